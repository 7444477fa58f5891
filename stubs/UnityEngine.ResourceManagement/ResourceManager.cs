// Stand-in for Unity Addressables' ResourceManager: the handler that operation errors are reported to.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        public static Action<AsyncOperationHandle, Exception> ExceptionHandler { get; set; }
    }
}
