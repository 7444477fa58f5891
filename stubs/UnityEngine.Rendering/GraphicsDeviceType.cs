// Stand-in for Unity's Rendering.GraphicsDeviceType: the graphics APIs (Null: no device, as in this player).
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLCore = 17,
        Vulkan = 21
    }
}
