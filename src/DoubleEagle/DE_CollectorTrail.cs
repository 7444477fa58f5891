
/*
 * Uses the shared CollectorTrail behaviour unchanged.
 */
namespace DoubleEagle
{
    public class DE_CollectorTrail : CollectorTrail
    {
        
    }
}
