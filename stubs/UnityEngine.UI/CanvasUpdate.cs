// Stand-in for Unity's UnityEngine.UI.CanvasUpdate: the stages of a canvas update at which UI elements rebuild.
namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4
    }
}
