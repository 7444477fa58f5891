/*
 * Enumerations for the diamond symbol IDs (p10 at -1 up to p16 at 5), the pick outcome types and
 * the stages of a pick sequence.
 */
namespace Games.RTR2._Scripts
{
    public enum DIAMOND_SYMBOL_ID
    {
        p10 = -1,
        p11 = 0,
        p12 = 1,
        p13 = 2,
        p14 = 3,
        p15 = 4,
        p16 = 5,
    }  

    public enum RTR_PickType
    {
        Mini =0,
        Minor,
        Major,
        Mega,
        Ultra,
        Gusher,
        Remover,
    }
    
    public enum RTR_SIR_State
    {
        Intro,
        WaitingPick,
        PickAnimation,
        Skipping,
        Ending
    }
}
