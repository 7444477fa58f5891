/*
 * Simulated light device that forwards light output to the external simulator through
 * HardwareSimulatorBridge under the device name "lights". attach registers its command handler and
 * turns output on. Button lamp changes go both to the light device and to the button simulator's
 * device. Full frames are sent only while the simulator has asked for refresh. lightEnabled gates
 * button lamps, and refreshEnabled, set by simulator commands, gates frames.
 */
using System;
using com.telbeno.common.light;


namespace com.telbeno.common.io {   
    public class LightSimulator : ILight
    {
        private String deviceName = "lights";
        private static String buttonDeviceName = ButtonSimulator.deviceName;
        private bool lightEnabled = false;
        /// <summary>
        /// Time of the last frame sent; writeFrame compares against it to throttle output.
        /// </summary>
        private DateTime start = DateTime.Now;
        private IOEventManager _eventManager;
        private bool refreshEnabled = false;

        #region HALInterface
        public Type configClass => typeof(DummyConfig);

        public object selectedConfigItem { get; private set; }
        public void initialize(IOEventManager eventManager, object config)
        {
            selectedConfigItem = config;
            _eventManager = eventManager;
        }

        /// <summary>
        /// Runs on the bridge's receiver thread. The simulator toggles frame streaming with these
        /// two commands, and any other command is ignored.
        /// </summary>
        private void onReceiveCommand(String[] command) {
            String head = command[0];
            switch (head) {
                case "light_refresh_enabled": {
                    refreshEnabled = true;
                    return;
                }
                case "light_refresh_disabled":
                {
                    refreshEnabled = false;
                    return;
                }
            }
        }
        #endregion

        #region ILight
        public void buttonLight(int number, bool value) {
            if (!lightEnabled) {
                return;
            }
            internalButtonLight(number, value);
        }

        /// <summary>
        /// number is 0-based: number 0 with value true sends "button1_light" and "True" to both
        /// devices, since bool concatenation gives "True" or "False".
        /// </summary>
        private void internalButtonLight(int number, bool value) {
            if (!lightEnabled)
            {
                return;
            }
            HardwareSimulatorBridge.instance.sendCommand(deviceName, "button" + (number+1) + "_light", "" + value);
            HardwareSimulatorBridge.instance.sendCommand(buttonDeviceName, "button" + (number + 1) + "_light", "" + value);
        }

        public void reset() {
            
        }

        public void attach()
        {
            // Registering with the bridge also creates the bridge and its sockets on first use.
            HardwareSimulatorBridge.instance.connect(deviceName, onReceiveCommand);
            lightEnabled = true;
            HardwareSimulatorBridge.instance.sendCommand(deviceName, "light_enabled", "true");
        }

        public void detach(bool waitForDispose = false)
        {
            // Clearing lightEnabled makes later buttonLight calls do nothing; refreshEnabled is
            // left as it was.
            lightEnabled = false;
            HardwareSimulatorBridge.instance.close(deviceName);
        }

        public void writeFrame(ref Byte[][] rgbvalues)
        {
            // Frames go out at most once per 33 ms, about 30 per second. Frames that arrive sooner
            // are dropped, not queued.
            if (refreshEnabled)
            {
                if ((DateTime.Now - start).TotalMilliseconds > 33)
                {
                    start = DateTime.Now;
                    // Each row becomes one field: rows {255,0,0} and {0,0,255} send "light_data",
                    // "255,0,0", "0,0,255".
                    String[] data = new String[rgbvalues.Length + 1];
                    data[0] = "light_data";
                    for (int i = 0; i < rgbvalues.Length; i++)
                    {
                        data[i + 1] = String.Join(",", rgbvalues[i]);
                    }
                    HardwareSimulatorBridge.instance.sendCommand(deviceName, data);
                }
            }
        }

        public void setEnabled(bool enabled) {
            if (lightEnabled != enabled) {
                // Lamps 0 to 2 are switched off before lightEnabled is cleared, because
                // internalButtonLight does nothing once it is false. The enabled message is sent
                // only on an actual change.
                if (!enabled)
                {
                    internalButtonLight(0, false);
                    internalButtonLight(1, false);
                    internalButtonLight(2, false);
                }
                lightEnabled = enabled;
                HardwareSimulatorBridge.instance.sendCommand(deviceName, "light_enabled", "" + enabled);
            }
        }
        #endregion

        #region HALInterface
        public int getSchema()
        {
            return 0;
        }

        public class DummyConfig
        {
        }

        public bool isAttached => true;
        #endregion
    }
}
