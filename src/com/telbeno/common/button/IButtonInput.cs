/*
 * Reads button presses by action, lists the buttons, and lights a button's lamp steadily or
 * flashing.
 */
using com.telbeno.common.hal;
using com.telbeno.common.model;

namespace com.telbeno.common.button {

    public enum LampMode
    {
        STATIC, FLASH
    }

    public interface IButtonInput : HALInterface
    {
        bool isPressed(ButtonAction name);

        ButtonInfo[] buttonList();
        
        void buttonLamp(ButtonAction action, bool value, LampMode mode);
    }
}
