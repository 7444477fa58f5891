// Stand-in for Unity's UnityEngine.ICanvasRaycastFilter: a component that decides whether a point on the screen hits its UI element.
namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
