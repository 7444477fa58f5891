// Stand-in for Unity's UnityEngine.WaitForFixedUpdate: a coroutine resumes after the next FixedUpdate.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
