// Stand-in for Quixant LibQxt's LPComponent.INTRUSION_DEFINITIONS, the intrusion (door switch)
// set-up handed to the logging processor. The callers only pass it on from their configuration.
namespace Quixant.LibQxt.LPComponent
{
    public class INTRUSION_DEFINITIONS
    {
    }
}
