// Stand-in for Unity's Rendering.ScriptableRenderContext: the context a render pipeline renders in; the command buffers given to it are run at once and draw nothing.
namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
        public void ExecuteCommandBuffer(CommandBuffer commandBuffer)
        {
            commandBuffer.Execute();
        }

        public void Submit()
        {
        }
    }
}
