// Stand-in for Unity's UnityEngine.EventSystems.IPointerExitHandler: a component that takes OnPointerExit events.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
