/*
 * A pattern light for the simulator setup that keeps the config and event manager from initialize
 * but acts on nothing. Pattern requests, attach, detach and reset do nothing, and it never
 * connects to HardwareSimulatorBridge. It always reports itself attached, with schema 0 and a
 * fixed controller type.
 */
using System;

namespace com.telbeno.common.io
{
    public class PatternLightSimulator : IPatternLight
    {
        private String deviceName = "patternlights";
        private static String buttonDeviceName = ButtonSimulator.deviceName;
        private bool lightEnabled = false;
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

        public int getSchema()
        {
            return 0;
        }

        /// <summary>
        /// Accepts any combination of pattern, color, speed and brightness, and sends nothing.
        /// </summary>
        public void pattern(IPatternLight.LightPattern pattern, IPatternLight.LightColor color, IPatternLight.LightSpeed speed, IPatternLight.LightBrightness brightness)
        {
            
        }

        public bool isAttached => true;
        #endregion

        private void onReceiveCommand(String[] command)
        {
        }

        public void reset()
        {

        }

        public void attach()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        /// <summary>
        /// Always returns the same controller type, regardless of config.
        /// </summary>
        public IPatternLight.LightControllerType getLightController()
        {
            return IPatternLight.LightControllerType.Quixant;
        }

        public class DummyConfig
        {
        }
    }
}
