/*
 * Reports battery count, names and status by calling native functions in libdpci.dll through
 * P/Invoke, and exposes them through the IBattery and HAL interfaces. initialize must run first:
 * it stores the config object and sets the library's battery check period to the one-day code,
 * throwing if the library returns -1. The attach, detach and reset members do nothing and
 * isAttached always returns true, so the object holds no state beyond the stored config.
 */
using System;
using System.Runtime.InteropServices;
using com.telbeno.common.battery;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using UnityEngine.Profiling;

namespace com.telbeno.hardware.battery
{
    public class AdvantechBattery: IBattery, HALInterface
    {
        /// <summary>
        /// These are period codes for dpci_bat_set_check_period, and only the one-day code is
        /// passed, in initialize.
        /// </summary>
        readonly int BAT_CHECKPERIOD_1MIN = 0x01;
        readonly int BAT_CHECKPERIOD_1HOUR = 0x02;
        readonly int BAT_CHECKPERIOD_1DAY = 0x03;
        readonly int BAT_CHECKPERIOD_1MONTH = 0x04;
        readonly int BAT_CHECKPERIOD_NONE = 0x00;

        [DllImport("libdpci.dll")]
        static extern int dpci_bat_num_batteries();

        [DllImport("libdpci.dll")]
        static extern int dpci_bat_read();

        [DllImport("libdpci.dll")]
        static extern int dpci_bat_get_status(int batt);

        [DllImport("libdpci.dll")]
        static extern int dpci_bat_name(int bat, IntPtr buf, int bufsiz);

        [DllImport("libdpci.dll")]
        static extern int dpci_bat_set_check_period(int code);

        /// <summary>
        /// There is no dedicated config type, so whatever object initialize receives is stored as
        /// it is.
        /// </summary>
        public Type configClass
        {
            get
            {
                return typeof(object);
            }
        }
        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object config)
        {
            selectedConfigItem = config;
            if (dpci_bat_set_check_period(BAT_CHECKPERIOD_1DAY) == -1)
                throw new Exception ("could not set up the battery check periodicity");
        }

        public int getBatteryCount()
        {
            return dpci_bat_num_batteries();
        }

        public string getBatteryName(int batteryNumber)
        {
            // A 10-byte unmanaged buffer receives the name, and the same size goes to the native
            // call as its limit. The finally block frees the buffer whether the read succeeds or
            // throws.
            IntPtr bufferString = Marshal.AllocHGlobal(10);
            try
            {
                if (dpci_bat_name(batteryNumber, bufferString, 10) != 0)
                    throw new Exception("It could not possible to read battery name");
                // The ANSI text up to the first zero byte is copied into a managed string before
                // the buffer is freed.
                return Marshal.PtrToStringAnsi(bufferString);
            }
            finally
            {
                Marshal.FreeHGlobal(bufferString);
            }
        }

        public BatteryStatus getBatteryStatus(int batteryNumber)
        {
            // 0 maps to CORRECT, any positive value to LOW, and a negative value throws.
            int status = dpci_bat_get_status(batteryNumber);
            if (status == 0)
                return BatteryStatus.CORRECT;
            if (status > 0)
                return BatteryStatus.LOW;

            throw new Exception("Cannot read battery status");
        }

        public void reset()
        {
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
