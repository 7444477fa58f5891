// Stand-in for Unity's Rendering.CommandBuffer: a list of rendering commands, kept and not executed.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
    }
}
