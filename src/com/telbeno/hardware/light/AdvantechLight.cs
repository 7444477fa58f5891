/*
 * Implements the light and HAL interfaces without driving any device. initialize keeps the config
 * object; attach, detach and setEnabled only change a flag; reset and writeFrame do nothing.
 */
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.light;
using com.telbeno.common.log;
using System;

namespace com.telbeno.hardware.light {
    public class AdvantechLight : ILight, HALInterface {
        AdvantechLightConfig _config;
        bool lightEnabled;
        /// <summary>
        /// initialize casts to this type, so any other non-null config object throws
        /// InvalidCastException.
        /// </summary>
        public Type configClass { get { return typeof(AdvantechLightConfig); } }
        public object Cabinet { get; private set; }
        public object selectedConfigItem { get { return _config; } }

        public void initialize(IOEventManager eventManager, object cfg) {
            _config = (AdvantechLightConfig)cfg;
        }

        public void attach() {
            lightEnabled = true;
        }

        public void detach(bool waitForDispose = false) {
            lightEnabled = false;
        }

        public void reset() {

        }

        public void writeFrame(ref byte[][] rgbvalues) {

        }

        public void setEnabled(bool enabled) {
            if (enabled != lightEnabled) {
                lightEnabled = enabled;
            }
        }

        public int getSchema() {
            return 0;
        }
        /// <summary>
        /// Reports attached before attach and after detach, because no connection is held.
        /// </summary>
        public bool isAttached { get { return true; } }
    }

    public class AdvantechLightConfig {

    }
}
