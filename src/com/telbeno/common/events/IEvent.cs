using com.telbeno.common.hal;

namespace com.telbeno.common.events
{
    /// <summary>
    /// The HAL's "events" device: a source of cabinet events (intrusion, power, battery, reset)
    /// that it dispatches through the IOEventManager given at initialize.
    /// </summary>
    public interface IEvent : HALInterface
    {
    }
}
