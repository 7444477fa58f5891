using com.telbeno.common.hal;

namespace com.telbeno.common.battery
{
    /// <summary>
    /// Distinct from com.telbeno.common.model.BatteryStatus, which has only LOW and CORRECT.
    /// </summary>
    public enum BatteryStatus
    {
        CORRECT,
        LOW,
        ERROR,
        NOT_FOUND
    }

    public interface IBattery : HALInterface
    {
        int getBatteryCount();
        string getBatteryName(int batteryNumber);
        BatteryStatus getBatteryStatus(int batteryNumber);
    }
}
