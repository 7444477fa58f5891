/*
 * Button device backed by the simulator bridge as "buttons". initialize connects and sends the
 * whole button config as JSON under "enabled_buttons". Incoming btnChanged and keyChanged messages
 * flip the named button's pressed flag and dispatch a press or release event. Lamp changes,
 * whether from the base flash loop or from buttonLamp, are sent to both the "buttons" and "lights"
 * devices.
 */
using com.telbeno.common.button;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using System;
using System.Linq;

namespace com.telbeno.common.io
{
    public class ButtonSimulator : HardwareButtonBase<ButtonConfig>
    {
        public static string deviceName = "buttons";

        /// <summary>
        /// A single two-element array reused by every updateLamp call.
        /// </summary>
        private string[] commandArray = new string[2];
        public override void initialize(IOEventManager eventManager, object config)
        {
            base.initialize(eventManager, config);

            HardwareSimulatorBridge.instance.connect(deviceName, onReceiveCommand);

            HardwareSimulatorBridge.instance.sendCommand(deviceName, "enabled_buttons", JsonUtils.toJson(this.config));
        }

        private void onReceiveCommand(string[] command)
        {
            switch(command[0]) 
            {
                case "btnChanged":
                case "keyChanged":
                    string buttonString = command[1];
                    // First throws InvalidOperationException if no button has that name. The
                    // message only toggles the state, so two messages for "Start" give a press and
                    // then a release.
                    var button = config.buttons.First(bt => bt.name == buttonString);
                    button.isPressed = !button.isPressed;

                    eventManager.dispatch<ButtonInfo>(button.isPressed ? IOEventType.BUTTON_PRESS_EVENT : IOEventType.BUTTON_RELEASE_EVENT, button);
                    break;
            }
        }

        public override void detach(bool waitForDispose = false)
        {
            base.detach(waitForDispose);
            HardwareSimulatorBridge.instance.close(deviceName);
        }

        protected override void updateLamp(ButtonInfo buttonInfo)
        {
            // A lamp is lit only when it is enabled and in its on phase.
            bool ligado = buttonInfo.lampEnabled && buttonInfo.lampOn;

            try
            {
                // For example, name "Start" with the lamp lit sends ["start_light","True"].
                commandArray[0] = $"{buttonInfo.name.ToLower()}_light";
                commandArray[1] = ligado.ToString();
                HardwareSimulatorBridge.instance.sendCommand(deviceName, commandArray);
                HardwareSimulatorBridge.instance.sendCommand("lights", commandArray);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so the flash loop keeps running.
                logger.WARNING(LogCategory.IO, $"Button light {buttonInfo.name} {ligado} failed");
                logger.WARNING(LogCategory.IO, e.StackTrace);
            }
        }
    }
}
