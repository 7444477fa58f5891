// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData: the data an event handler receives.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
