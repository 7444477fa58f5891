/*
 * Tracks three battery states pushed by the LibQxt library rather than polled. initialize stores
 * the config, initializes QuixantPortWrapper, and under that wrapper's global lock registers
 * BatteryCallBack with qxt_battery_check. After that, the callback rewrites the three static
 * status bytes whenever interrupt 61 arrives, and getBatteryStatus only reads those bytes. Before
 * the first callback each byte is 0, so every battery reports NOT_FOUND. The statics are shared by
 * all instances.
 */
using System;
using Quixant.LibQxt;
using Quixant.LibQxt.LPComponent;
using com.telbeno.common.battery;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.battery
{
    public class QuixantBattery : IBattery, HALInterface
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(QuixantBattery));


        /// <summary>
        /// Each field holds a two-bit status, written by BatteryCallBack and read by
        /// getBatteryStatus.
        /// </summary>
        static byte bat1Status;
        static byte bat2Status;
        static byte bat3Status;

        public Type configClass
        {
            get
            {
                return typeof(object);
            }
        }
        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
            QuixantPortWrapper.initialize();

            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                LoggingProcessor.qxt_battery_check(8, BatteryCallBack);
            }
        }


        public BatteryStatus getBatteryStatus(int batteryNumber)
        {
            byte status;
            switch (batteryNumber)
            {
            case 0:
                status = bat1Status;
                break;
            case 1:
                status = bat2Status;
                break;
            // Any number other than 0 or 1, negative ones included, selects the third battery.
            default:
                status = bat3Status;
                break;
            }

            // Two-bit codes: 1 (good) is CORRECT, 3 (bad) is LOW, and 0 or 2 is NOT_FOUND.
            switch (status)
            {
            case 1:
                return BatteryStatus.CORRECT;
            case 3:
                return BatteryStatus.LOW;
            default:
                return BatteryStatus.NOT_FOUND;
            }
        }

        internal static void BatteryCallBack(ref intHandler intHand)
        {
            try
            {

                // Other interrupt numbers are ignored, and the stored states stay as they were.
                if (intHand.interrupt == 61)
                {
                    // Only the low byte of value2 is used: battery 1 is in bits 0-1, battery 2 in
                    // bits 2-3 and battery 3 in bits 4-5. For example, 0x1D (0001 1101) yields 1,
                    // 3 and 1, which read as CORRECT, LOW and CORRECT.
                    byte batteryStatus = (byte)(intHand.value2 & 0xFF);
                    bat1Status = (byte)(batteryStatus & 0x3);
                    bat2Status = (byte)((batteryStatus >> 2) & 0x3);
                    bat3Status = (byte)((batteryStatus >> 4) & 0x3);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so none propagates back to the library
                // that invoked the callback.
                logger.EXCEPTION(LogCategory.HARDWARE, e, new object[] { "FAILED INSIDE QXT BATTERY CALLBACK" });
            }
        }




        public void reset()
        {
        }


        public void dispose()
        {
        }


        public int getBatteryCount()
        {
            // The count is fixed at three, one for each status byte.
            return 3;
        }

        public string getBatteryName(int batteryNumber)
        {
            // Names follow the same mapping as getBatteryStatus, so any number other than 0 or 1
            // gives BATTERY3.
            switch (batteryNumber)
            {
            case 0:
                return "BATTERY1";

            case 1:
                return "BATTERY2";
            }
            return "BATTERY3";
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public bool isAttached
        {
            get
            {
                return true;
            }
        }

        public void attach()
        {
        }
    }
}
