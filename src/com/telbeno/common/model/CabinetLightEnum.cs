/*
 * Cabinet light colors as 24-bit 0xRRGGBB values, so YELLOW is full red plus full green and
 * TURN_OFF is zero.
 */
namespace com.telbeno.common.model
{
    public enum CabinetLightEnum
    {
        TURN_OFF = 0x000000,
        RED = 0xff0000,
        GREEN = 0x00ff00,
        BLUE = 0x0000ff,
        YELLOW = 0xffff00,
        MAGENTA = 0xff00ff,
        CYAN = 0x00ffff,
        WHITE = 0xffffff
    }
}
