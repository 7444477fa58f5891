// Stand-in for Unity's UnityEngine.YieldInstruction: the base of what a coroutine can wait on.
namespace UnityEngine
{
    public class YieldInstruction
    {
        // Whether a coroutine that yielded this must still wait; stand-ins of other modules (AsyncOperation, tweens) override it.
        internal virtual bool IsWaiting()
        {
            return false;
        }
    }
}
