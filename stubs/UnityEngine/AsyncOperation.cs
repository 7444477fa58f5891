// Stand-in for Unity's AsyncOperation: a background operation a coroutine can wait for.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
    }
}
