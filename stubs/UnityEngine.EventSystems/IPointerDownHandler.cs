// Stand-in for Unity's UnityEngine.EventSystems.IPointerDownHandler: a component that takes OnPointerDown events.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
