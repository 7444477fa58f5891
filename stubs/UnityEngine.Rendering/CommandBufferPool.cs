// Stand-in for Unity's Rendering.CommandBufferPool: reused command buffers.
namespace UnityEngine.Rendering
{
    public static class CommandBufferPool
    {
    }
}
