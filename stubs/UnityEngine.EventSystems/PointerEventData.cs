// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData: a pointer (touch or mouse) event and where on the screen it is.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}
