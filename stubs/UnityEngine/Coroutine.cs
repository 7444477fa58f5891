// Stand-in for Unity's UnityEngine.Coroutine: a running coroutine, which another coroutine can wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object waitingFor;
        internal float resumeAt;
        internal int yieldFrame;
        internal Coroutine child;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }

        internal override bool IsWaiting()
        {
            return !done;
        }
    }
}
