/*
 * Grid slot with no members beyond what AbstractGridSlot provides.
 */
namespace _Core._Scripts.BaseScripts
{
    public class IJP_GridSlot : AbstractGridSlot
    {
    }
}
