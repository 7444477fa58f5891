// Stand-in for Unity's UnityEngine.EventSystems.IDragHandler: a component that takes OnDrag events.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
