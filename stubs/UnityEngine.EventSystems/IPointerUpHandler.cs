// Stand-in for Unity's UnityEngine.EventSystems.IPointerUpHandler: a component that takes OnPointerUp events.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
