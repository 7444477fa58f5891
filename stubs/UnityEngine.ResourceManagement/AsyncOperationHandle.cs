// Stand-in for Unity Addressables' AsyncOperationHandle: a finished operation's status, result and
// error. Every operation of the stand-in is finished when it is handed out, so a Completed callback
// added to it runs at once, as Unity runs it on a finished operation.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
        internal sealed class State
        {
            public AsyncOperationStatus status;
            public object result;
            public Exception exception;
            public bool released;
        }

        internal readonly State state;

        internal AsyncOperationHandle(State state) { this.state = state; }

        public AsyncOperationStatus Status { get { return state.status; } }
        public object Result { get { return state.result; } }
        public Exception OperationException { get { return state.exception; } }
        public bool IsDone { get { return state != null; } }
        public bool IsValid() { return state != null && !state.released; }

        /// <summary>
        /// This download status carries no byte counts, unlike Unity, which fills TotalBytes and
        /// DownloadedBytes from the operation's downloads; Percent here comes from IsDone alone.
        /// </summary>
        public DownloadStatus GetDownloadStatus() { return new DownloadStatus { IsDone = IsDone }; }

        public event Action<AsyncOperationHandle> Completed
        {
            add { value(this); }
            remove { }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        readonly AsyncOperationHandle.State state;

        internal AsyncOperationHandle(TObject result, Exception exception)
        {
            state = new AsyncOperationHandle.State
            {
                status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed,
                result = result,
                exception = exception,
            };
        }

        public AsyncOperationStatus Status { get { return state == null ? AsyncOperationStatus.None : state.status; } }
        public TObject Result { get { return state == null ? default : (TObject)state.result; } }
        public Exception OperationException { get { return state?.exception; } }
        public bool IsDone { get { return state != null; } }
        public bool IsValid() { return state != null && !state.released; }

        /// <summary>
        /// This download status carries no byte counts, unlike Unity, which fills TotalBytes and
        /// DownloadedBytes from the operation's downloads; Percent here comes from IsDone alone.
        /// </summary>
        public DownloadStatus GetDownloadStatus() { return new DownloadStatus { IsDone = IsDone }; }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value(this); }
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.state);
        }
    }
}
