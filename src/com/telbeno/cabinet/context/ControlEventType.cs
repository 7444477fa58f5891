namespace com.telbeno.cabinet.context
{
    /// <summary>
    /// Values are fixed from 0 to 5. BUTTON_UP/BUTTON_DOWN and KEY_ON/KEY_OFF form pairs.
    /// </summary>
    public enum ControlEventType : int
    {
        BUTTON_UP = 0,
        BUTTON_DOWN = 1,
        KEY_ON = 2,
        KEY_OFF = 3,
        STATE_UPDATE = 4,
        COIN_OUT_COMPLETE = 5,
    }
}
