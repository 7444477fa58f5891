/*
 * Reports a battery by number together with its new status.
 */
namespace com.telbeno.common.model
{
    public class BatteryStatusChangeEvent
    {
        public int batteryNumber;
        public BatteryStatus status;
    }
}
