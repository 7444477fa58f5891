// Stand-in for Unity's EventType (IMGUI event kinds): the key events the project reads.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown = 4,
        KeyUp = 5,
    }
}
