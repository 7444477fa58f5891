// Stand-in for Quixant LibQLed's LedInfo, the colour of one LED in a pattern frame, in the order
// the LED strip takes it.
namespace Quixant.LibQLed
{
    public struct LedInfo
    {
        public byte g;
        public byte r;
        public byte b;

        public LedInfo(byte g, byte r, byte b)
        {
            this.g = g;
            this.r = r;
            this.b = b;
        }
    }
}
