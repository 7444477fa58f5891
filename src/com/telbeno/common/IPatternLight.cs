/*
 * Describes a cabinet light controller that runs a named pattern in one color at a chosen speed
 * and brightness, and reports which of three controller kinds drives it. As a HAL device it also
 * goes through the shared initialize and attach lifecycle.
 */
using com.telbeno.common.hal;

public interface IPatternLight : HALInterface
{
    public enum LightPattern
    {
        A_SOLID_COLOR = 0,
        B_FADE_COLOR = 1,
        C_CYCLE_ALL_COLORS = 2,
        D_FADE_ALL_COLORS = 3,
        E_MOVING_COLOR_SPACED = 4,
        F_GREEN_BLUE = 5,
        G_MOVING_RAINBOW = 6,
        H_MOVING_RAINBOW_SPACED = 7,
        I_WHITE_LED_CHASER = 8,
        J_RAINBOW = 9,
        SPINNING = 10,
        REVERSE_SPINNING = 11,
        GIG_SPINNING = 12,
        GAMBLE_SPINNING = 13,
        FLASHING = 14,
        FAST_STROBING = 15,
        CONSTANT = 16,
        NONE = 17,
        PILOT_GAMES = 18,
    }

    /// <summary>
    /// Speed and brightness both run from their strongest setting at 0 down to OFF as the last
    /// value, so the default of each enum is VERY_FAST or HIGH.
    /// </summary>
    public enum LightSpeed
    {
        VERY_FAST = 0,
        FAST = 1,
        REGULAR = 2,
        SLOW = 3,
        VERY_SLOW = 4,
        OFF = 5,
    }

    public enum LightColor
    {
        RED = 0,
        ORANGE = 1,
        YELLOW = 2,
        GREEN = 3,
        CYAN = 4,
        BLUE = 5,
        PURPLE = 6,
        WHITE = 7,
    }

    public enum LightBrightness
    {
        HIGH = 0,
        MEDIUM = 1,
        LOW = 2,
        OFF = 3,
    }

    public enum LightControllerType
    {
        Quixant = 0,
        Goldfinger=1,
        Replayer=2
    }

    void pattern(LightPattern pattern, LightColor color, LightSpeed speed, LightBrightness brightness);

    LightControllerType getLightController();
}
