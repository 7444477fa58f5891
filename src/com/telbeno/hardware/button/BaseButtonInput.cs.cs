/*
 * Turns raw input-port bytes into button press and release events, and drives button lamps through
 * output-port bytes, with subclasses supplying the actual port access through readInputByte and
 * writeOuputPort. initialize loads lamp overrides from config, reads four input ports once to set
 * each button's initial pressed state, subscribes to the event manager, and then turns every
 * button lamp off. Afterwards each HAL_CHECK_BUTTONS event carries a PortInfo whose previous and
 * current bytes are compared to dispatch BUTTON_PRESS or BUTTON_OFF. Lamp writes go through the
 * shared output array, so writing one bit keeps the other bits on that port.
 */
using System;
using System.Linq;
using com.telbeno.common.button;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.hardware.button
{
    public abstract class BaseButtonInput : HardwareButtonBase<ButtonConfig>
    {
        /// <summary>
        /// Holds the last byte written to each of four output ports. updateLamp changes one bit and
        /// writes the whole byte back, so lamp ports must be 0-3.
        /// </summary>
        public byte[] output = new byte[4];


        protected BaseButtonInput()
        {
        }


        protected abstract byte readInputByte(int port);


        protected abstract void writeOuputPort(int port, byte data);


        public override void initialize(IOEventManager eventManager, object config)
        {
            base.initialize(eventManager, config);
            populateLampConfig();
            configureInitialButtonState();
            eventManager.registerCallback(new Action<IOEvent>(OnIOEvent));
            clearLightBits();
        }


        private void populateLampConfig()
        {
            // A config without a lamps list leaves each button lamp on the button's own port and
            // bit.
            if (config.lamps != null)
            {
                foreach (LampInfo lamp in config.lamps)
                {
                    lamps[lamp.name] = lamp;
                }
            }
        }


        private void clearLightBits()
        {
            foreach (ButtonInfo buttonInfo in config.buttons)
            {
                buttonLamp(buttonInfo.buttonAction, false, LampMode.STATIC);
            }
        }


        private void OnIOEvent(IOEvent ioEvent)
        {
            if (ioEvent.EventType == IOEventType.HAL_CHECK_BUTTONS)
            {
                PortInfo portInfo = (PortInfo)ioEvent.Data;
                changeChecker(portInfo);
            }
        }


        private void configureInitialButtonState()
        {
            PortInfo[] inputPorts = createInputPortInfos();
            updateInputPortsState(inputPorts);
            foreach (ButtonInfo button in config.buttons)
            {
                // This indexes by button.port, so every button's port must be 0-3 or initialize
                // throws.
                button.isPressed = isOn(inputPorts[button.port].currentState, button);
                button.lampMode = LampMode.STATIC;
            }
        }


        private bool isOn(byte currentState, ButtonInfo buttonInfo)
        {
            bool state = HalUtils.isBitOn(currentState, buttonInfo.bit);
            // Without invert, a cleared bit counts as pressed; with invert, a set bit does. For
            // example, state 0b00000100 with bit 2 and invert false reads as not pressed.
            if (!buttonInfo.invert)
            {
                return !state;
            }

            return state;
        }


        public void updateInputPortsState(PortInfo[] inputPorts)
        {
            byte currentInputState = 0;
            for (int portIndex = 0; portIndex < inputPorts.Length; portIndex++)
            {
                // Each port is read at the index equal to its array position. The current byte
                // moves into previous first, so the pair records the latest change.
                currentInputState = readInputByte(portIndex);
                inputPorts[portIndex].previousState = inputPorts[portIndex].currentState;
                inputPorts[portIndex].currentState = currentInputState;
            }
        }


        private PortInfo[] createInputPortInfos()
        {
            PortInfo[] inputPorts = new PortInfo[4];
            for (int portIndex = 0; portIndex < inputPorts.Length; portIndex++)
            {
                inputPorts[portIndex] = new PortInfo(portIndex);
            }

            return inputPorts;
        }


        private void changeChecker(PortInfo portinfo)
        {
            foreach (ButtonInfo button in config.buttons)
            {
                if (button.port == portinfo.portNumber)
                {
                    // Events are dispatched only on a change of state: a bit that did not change
                    // produces none. Every button on the port is checked, so one byte change can
                    // dispatch several events.
                    if (!isOn(portinfo.currentState, button) && isOn(portinfo.previousState, button))
                    {
                        button.isPressed = false;
                        eventManager.dispatch(new IOEvent(IOEventType.BUTTON_OFF, button));
                    }
                    else if (isOn(portinfo.currentState, button) && !isOn(portinfo.previousState, button))
                    {
                        button.isPressed = true;
                        eventManager.dispatch(new IOEvent(IOEventType.BUTTON_PRESS, button));
                    }
                }
            }
        }


        public override void detach(bool waitForDispose = false)
        {
            base.detach(waitForDispose);
            eventManager.unregisterCallback(new Action<IOEvent>(OnIOEvent));
            clearLightBits();
        }


        public bool isPressed(string name)
        {
            // The first button with a matching name wins, and an unknown name gives false.
            foreach (ButtonInfo button in config.buttons)
            {
                if (button.name == name)
                {
                    return button.isPressed;
                }
            }

            return false;
        }


        public int getButtonCount()
        {
            // Only entries typed BUTTON are counted, and other button types in config are left
            // out.
            return config.buttons.Where(x => x.buttonType == ButtonType.BUTTON).Count();
        }


        protected override void updateLamp(ButtonInfo buttonInfo)
        {
            try
            {
                int port = buttonInfo.port;
                int bit = buttonInfo.bit;
                // A lamp entry with the button's name redirects the write to that lamp's port and
                // bit.
                if (lamps.ContainsKey(buttonInfo.name))
                {
                    LampInfo lampInfo = lamps[buttonInfo.name];
                    port = lampInfo.port;
                    bit = lampInfo.bit;
                }

                // For example, bit 3 gives mask 0x08. Lighting ORs it into output[port], and
                // unlighting ANDs with 0xF7, leaving the other bits as they were.
                byte mask = (byte)(1 << bit);
                // A lamp lights only when it is both enabled and on.
                bool needsToBeLit = buttonInfo.lampEnabled && buttonInfo.lampOn;
                if (needsToBeLit)
                {
                    output[port] = (byte)(output[port] | mask);
                }
                else
                {
                    output[port] = (byte)(output[port] & ~mask);
                }

                writeOuputPort(port, output[port]);
            }
            catch (Exception e)
            {
                // Failures, such as a port outside 0-3, are logged as warnings and not rethrown.
                logger.WARNING(LogCategory.HARDWARE, new object[] { "Button light update failed" });
                logger.WARNING(LogCategory.HARDWARE, new object[] { e.StackTrace });
            }
        }
    }
}
