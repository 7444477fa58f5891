// Stand-in for Unity's Rendering.AsyncGPUReadback: reads a texture's pixels back from the GPU.
namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
    }
}
