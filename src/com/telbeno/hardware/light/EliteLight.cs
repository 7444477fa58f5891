/*
 * Drives a light through EliteLightDirectAccess. initialize stores the config, attach opens the
 * connection sized by maxLights, writeFrame passes frames through unchanged, and detach closes the
 * connection and drops it. Calls must come in that order: attach reads _config, and writeFrame,
 * setEnabled and detach use directAccess without a null check. Exceptions from writeFrame and
 * setEnabled are caught and dropped, but detach before attach throws NullReferenceException.
 */
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.light;
using com.telbeno.common.log;
using System;

namespace com.telbeno.hardware.light {
    public class EliteLight : ILight, HALInterface {
        public class EliteLightConfig {
            public int schema;
            public int maxLights = 64;
        }
        EliteLightConfig _config;
        /// <summary>
        /// The four null rows are allocated on the first disable and reused by later disables, so
        /// the zero frame is built only once.
        /// </summary>
        byte[][] emptyLightArray = new byte[4][] { null, null, null, null };
        EliteLightDirectAccess directAccess;
        private static ILog logger = LoggerFactory.getLogger(typeof(EliteLight));
        bool lightEnabled;

        public static string qb029on = "qb029,0 qb029,1 qb029,2 qb029,3";
        public Type configClass { get { return typeof(EliteLightConfig); } }
        public object selectedConfigItem { get { return _config; } }

        public void initialize(IOEventManager eventManager, object config) {
            _config = (EliteLightConfig)config;
        }

        public void attach() {
            directAccess = new EliteLightDirectAccess();
            // maxLights is 64 unless the config object sets another value.
            directAccess.connect(_config.maxLights);

            lightEnabled = true;
        }

        public void reset() {
            
        }

        public void detach(bool waitForDispose = false) {
            directAccess.disconnect();
            lightEnabled = false;
            directAccess = null;
        }

        public void writeFrame(ref byte[][] rgbvalues) {
            try {
                directAccess.writeFrame(ref rgbvalues);
            } catch (Exception) {
            }
        }

        public void setEnabled(bool enabled) {
            try {
                logger.PLAYER_DEBUG(LogCategory.LIGHT, "Setting light to enabled state " + enabled);

                // Only a change of state acts. Disabling writes one all-zero frame, waiting out a
                // write in progress so it is not dropped, and enabling writes nothing. writeFrame
                // is not gated by lightEnabled, so later frames still go out while disabled.
                if (lightEnabled != enabled) {
                    lightEnabled = enabled;

                    if (!lightEnabled) {
                        if (emptyLightArray[0] == null) {
                            // Each row holds three bytes per light, so with 64 lights every row is
                            // 192 zero bytes.
                            this.emptyLightArray[0] = new byte[_config.maxLights * 3];
                            this.emptyLightArray[1] = new byte[_config.maxLights * 3];
                            this.emptyLightArray[2] = new byte[_config.maxLights * 3];
                            this.emptyLightArray[3] = new byte[_config.maxLights * 3];
                        }

                        directAccess.writeFrame(ref emptyLightArray, true);
                    }
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Reads _config, so calling this before initialize throws.
        /// </summary>
        public int getSchema() {
            return _config.schema;
        }

        public bool isAttached {
            get {
                // False before attach and after detach. Between them it follows the connection's
                // Initialized flag.
                return directAccess != null && directAccess.Initialized;
            }
        }

    }

}
