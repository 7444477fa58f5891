namespace com.telbeno.common.model {

    /// <summary>
    /// Unrelated to com.telbeno.common.battery.BatteryStatus; here LOW is 0 and so the default.
    /// </summary>
    public enum BatteryStatus
    {
        LOW = 0,
        CORRECT = 1
    }

}
