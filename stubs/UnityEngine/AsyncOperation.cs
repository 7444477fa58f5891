// Stand-in for Unity's AsyncOperation: a background operation a coroutine can wait for.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }

        public float progress => isDone ? 1f : 0f;

        // Called at once when the operation is already done.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else onCompleted += value;
            }
            remove { onCompleted -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            Action<AsyncOperation> handlers = onCompleted;
            onCompleted = null;
            handlers?.Invoke(this);
        }

        internal override bool IsWaiting()
        {
            return !isDone;
        }
    }
}
