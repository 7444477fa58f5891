// Stand-in for Unity's BatteryStatus: whether the device's battery charges.
namespace UnityEngine
{
    public enum BatteryStatus
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        NotCharging = 3,
        Full = 4
    }
}
