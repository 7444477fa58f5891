// Stand-in for Quixant LibQxt's interrupt callback type: a handler that takes the interrupt record.
namespace Quixant.LibQxt
{
    public delegate void InterruptHandler(ref intHandler intHand);
}
