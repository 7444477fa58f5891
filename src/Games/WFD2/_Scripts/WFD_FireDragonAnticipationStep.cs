/*
 * An anticipation step that adds nothing to its base class.
 */
using _Core._Scripts;

namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonAnticipationStep : WFD_BaseModularGridAnticipation
    {
    }
}
