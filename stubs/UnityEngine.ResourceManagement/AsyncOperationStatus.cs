// Stand-in for Unity Addressables' AsyncOperationStatus.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }
}
