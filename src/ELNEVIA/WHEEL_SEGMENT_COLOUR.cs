/*
 * Colours that select each segment's Spine clips in SegmentSetup.
 */
namespace ELNEVIA
{
    [System.Serializable]
    public enum WHEEL_SEGMENT_COLOUR
    {
        YELLOW,
        GREEN,
        BLUE,
        PURPLE,
        ORANGE,
        RED,
    }
}
