// Stand-in for Quixant LibQxt's interrupt record, handed to the interrupt callbacks: the interrupt
// code and its value. No board is present here, so no callback ever receives one.
namespace Quixant.LibQxt
{
    public struct intHandler
    {
        public int interrupt;
        public uint value1;
        public uint value2;
    }
}
