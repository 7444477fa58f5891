// Stand-in for Unity's UnityEngine.EventSystems.IPointerClickHandler: a component that takes OnPointerClick events.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
