// Stand-in for Unity's Rendering.AsyncGPUReadbackRequest: one read-back of pixels and its outcome.
namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
    }
}
