using System;
using com.telbeno.common.events;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.hardware.port;
using Quixant.LibQxt;
using Quixant.LibQxt.GPIOComponent;
using Quixant.LibQxt.LPComponent;

namespace com.telbeno.hardware.events
{
    /// <summary>
    /// Routes LibQxt logging-processor interrupts into IOEventManager dispatches. All setup happens
    /// in initialize, and attach and detach do nothing, so nothing in this class removes the
    /// installed handlers.
    /// </summary>
    public class QuixantEvent : IEvent, HALInterface
    {
        /// <summary>
        /// Values are compared with intHand.interrupt after a cast to int, so they must match the
        /// library's codes exactly. Codes 0x1E to 0x4F are not listed and never match a case.
        /// </summary>
        public enum QuixantEventCode : uint
        {
            // <summary>QXT_LP_INTRUSION_DOOR_0  - Event Code for main door open</summary>
            INTRUSION_DOOR_0_OPEN = 0x00000001,
            // <summary>QXT_LP_INTRUSION_DOOR_1  - Event Code for Cabinet (Bill Door) door open</summary>
            INTRUSION_DOOR_1_OPEN = 0x00000002,
            // <summary>QXT_LP_INTRUSION_DOOR_2  - Event Code for Operator Menu door open</summary>
            INTRUSION_DOOR_2_OPEN = 0x00000003,
            // <summary>QXT_LP_INTRUSION_DOOR_3  - Event Code for Cabinet (Cash Door) door open</summary>
            INTRUSION_DOOR_3_OPEN = 0x00000004,
            // <summary>QXT_LP_INTRUSION_DOOR_4  - Event Code for Drop Door (Lid) open</summary>
            INTRUSION_DOOR_4_OPEN = 0x00000005,
            // <summary>QXT_LP_INTRUSION_DOOR_5  - Event Code for Cabinet (Side) door open</summary>
            INTRUSION_DOOR_5_OPEN = 0x00000006,
            // <summary>QXT_LP_INTRUSION_DOOR_6  - Event Code for Cabinet (Center) door open</summary>
            INTRUSION_DOOR_6_OPEN = 0x00000007,
            // <summary>QXT_LP_INTRUSION_DOOR_7  - Event Code for Logic Menu door open</summary>
            INTRUSION_DOOR_7_OPEN = 0x00000008,

            // <summary>QXT_LP_INTRUSION_DOOR_0_CLOSED  - Event Code for main door closed</summary>
            INTRUSION_DOOR_0_CLOSED = 0x00000009,
            // <summary>QXT_LP_INTRUSION_DOOR_1_CLOSED  - Event Code for Cabinet (Bill Door) door closed</summary>
            INTRUSION_DOOR_1_CLOSED = 0x0000000A,
            // <summary>QXT_LP_INTRUSION_DOOR_2_CLOSED  - Event Code for Operator Menu door closed</summary>
            INTRUSION_DOOR_2_CLOSED = 0x0000000B,
            // <summary>QXT_LP_INTRUSION_DOOR_3_CLOSED  - Event Code for Cabinet (Cash Door) door closed</summary>
            INTRUSION_DOOR_3_CLOSED = 0x0000000C,
            // <summary>QXT_LP_INTRUSION_DOOR_4_CLOSED  - Event Code for Drop Door (Lid) closed</summary>
            INTRUSION_DOOR_4_CLOSED = 0x0000000D,
            // <summary>QXT_LP_INTRUSION_DOOR_5_CLOSED  - Event Code for Cabinet (Side) door closed</summary>
            INTRUSION_DOOR_5_CLOSED = 0x0000000E,
            // <summary>QXT_LP_INTRUSION_DOOR_6_CLOSED  - Event Code for Cabinet (Center) door closed</summary>
            INTRUSION_DOOR_6_CLOSED = 0x0000000F,
            // <summary>QXT_LP_INTRUSION_DOOR_7_CLOSED  - Event Code for Logic Menu door closed</summary>
            INTRUSION_DOOR_7_CLOSED = 0x00000010,

            // <summary>QXT_LP_WATCHDOG_TIMER_RESET  - Event Code for Watdhog Timer reset</summary>
            WATCHDOG_TIMER_RESET = 0x00000011,
            // <summary>QXT_LP_AC_POWER_OFF  - Event Code for power drop</summary>
            AC_POWER_OFF = 0x00000012,
            // <summary>QXT_LP_AC_POWER_ON  - Event Code for power arrived</summary>
            AC_POWER_ON = 0x00000013,
            // <summary>QXT_LP_SYSTEM_AUTO_WAKEUP  - Event Code for wake on call</summary>
            SYSTEM_AUTO_WAKEUP = 0x00000014,
            // <summary>QXT_LP_KEY_TAMPER_REMOVED  - Event Code for SW tamper removal</summary>
            KEY_TAMPER_REMOVED = 0x00000015,
            // <summary>QXT_LP_KEY_MICRO_REMOVED  - Event Code for SW micro removal</summary>
            KEY_MICRO_REMOVED = 0x00000016,
            // <summary>QXT_LP_BATTERY_0_ALARM - Event Code for battery 1 drops to last (Alarm)</summary>
            BATTERY_0_ALARM = 0x00000017,
            // <summary>QXT_LP_BATTERY_0_WARNING - Event Code for battery 1 back to Warning</summary>
            BATTERY_0_WARNING = 0x00000018,
            // <summary>QXT_LP_BATTERY_1_ALARM - Event Code for battery 2 drops to last (Alarm)</summary>
            BATTERY_1_ALARM = 0x00000019,
            // <summary>QXT_LP_BATTERY_1_WARNING - Event Code for battery 2 back to Warning</summary>
            BATTERY_1_WARNING = 0x0000001A,
            // <summary>QXT_LP_BATTERY_2_ALARM - Event Code for battery 3 drops to last (Alarm)</summary>
            BATTERY_2_ALARM = 0x0000001B,
            // <summary>QXT_LP_BATTERY_2_WARNING - Event Code for battery 3 back to Warning</summary>
            BATTERY_2_WARNING = 0x0000001C,
            // <summary>QXT_LP_MICRO_RESTARTED  - Event Code for the Micro's restart</summary>
            MICRO_RESTARTED = 0x0000001D,


            // <summary>QXT_LP_INTRUSION_DOOR_8_OPEN  - Event Code for door #08 open</summary>
            INTRUSION_DOOR_8_OPEN = 0x00000050,
            // <summary>QXT_LP_INTRUSION_DOOR_9_OPEN  - Event Code for door #09 open</summary>
            INTRUSION_DOOR_9_OPEN = 0x00000051,
            // <summary>QXT_LP_INTRUSION_DOOR_10_OPEN  - Event Code for door #10 open</summary>
            INTRUSION_DOOR_10_OPEN = 0x00000052,
            // <summary>QXT_LP_INTRUSION_DOOR_11_OPEN  - Event Code for door #11 open</summary>
            INTRUSION_DOOR_11_OPEN = 0x00000053,
            // <summary>QXT_LP_INTRUSION_DOOR_12_OPEN  - Event Code for door #12 open</summary>
            INTRUSION_DOOR_12_OPEN = 0x00000054,
            // <summary>QXT_LP_INTRUSION_DOOR_13_OPEN  - Event Code for door #13 open</summary>
            INTRUSION_DOOR_13_OPEN = 0x00000055,
            // <summary>QXT_LP_INTRUSION_DOOR_14_OPEN  - Event Code for door #14 open</summary>
            INTRUSION_DOOR_14_OPEN = 0x00000056,
            // <summary>QXT_LP_INTRUSION_DOOR_15_OPEN  - Event Code for door #15 open</summary>
            INTRUSION_DOOR_15_OPEN = 0x00000057,


            // <summary>QXT_LP_INTRUSION_DOOR_8_CLOSED  - Event Code for door #08 closed</summary>
            INTRUSION_DOOR_8_CLOSED = 0x00000058,
            // <summary>QXT_LP_INTRUSION_DOOR_9_CLOSED  - Event Code for door #09 closed</summary>
            INTRUSION_DOOR_9_CLOSED = 0x00000059,
            // <summary>QXT_LP_INTRUSION_DOOR_10_CLOSED  - Event Code for door #10 closed</summary>
            INTRUSION_DOOR_10_CLOSED = 0x0000005A,
            // <summary>QXT_LP_INTRUSION_DOOR_11_CLOSED  - Event Code for door #11 closed</summary>
            INTRUSION_DOOR_11_CLOSED = 0x0000005B,
            // <summary>QXT_LP_INTRUSION_DOOR_12_CLOSED  - Event Code for door #12 closed</summary>
            INTRUSION_DOOR_12_CLOSED = 0x0000005C,
            // <summary>QXT_LP_INTRUSION_DOOR_13_CLOSED  - Event Code for door #13 closed</summary>
            INTRUSION_DOOR_13_CLOSED = 0x0000005D,
            // <summary>QXT_LP_INTRUSION_DOOR_14_CLOSED  - Event Code for door #14 closed</summary>
            INTRUSION_DOOR_14_CLOSED = 0x0000005E,
            // <summary>QXT_LP_INTRUSION_DOOR_15_CLOSED  - Event Code for door #15 closed</summary>
            INTRUSION_DOOR_15_CLOSED = 0x0000005F
        }

        /// <summary>
        /// Deserialized configuration. definitions is passed unchanged to qxtLpDefineIntrusions.
        /// </summary>
        public class QuixantEventConfig
        {
            public INTRUSION_DEFINITIONS definitions;
        }

        private static ILog logger = LoggerFactory.getLogger(typeof(QuixantEvent));
        /// <summary>
        /// Static because HandleInterrupts is static. A second initialize replaces it for every
        /// instance.
        /// </summary>
        private static IOEventManager eventManager;

        public Type configClass => typeof(QuixantEventConfig);

        public object selectedConfigItem => _config;

        private QuixantEventConfig _config;

        /// <summary>
        /// Order matters here: the port wrapper is initialized first, then intrusions are defined,
        /// then interrupt handlers are installed. Library calls run under quixantGlobalLock, the
        /// same lock QuixantClock takes around its RTC calls.
        /// </summary>
        public void initialize(IOEventManager eventManager, object config)
        {
            QuixantEvent.eventManager = eventManager;
            // A config of another type throws InvalidCastException. A null config fails at
            // _config.definitions.
            this._config = (QuixantEventConfig) config;
            QuixantPortWrapper.initialize();
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                LoggingProcessor.qxtLpDefineIntrusions(_config.definitions);
                // There is one registration per index from 0 to 7, all pointing to
                // HandleInterrupts. The third argument differs per index (7, 7, 0xFF, 0xFF, 61, 0,
                // 0, 0) and is passed as given.
                GPIO.qxt_std_interrupts(0, 1, 7, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(1, 1, 7, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(2, 1, 0xFF, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(3, 1, 0xFF, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(4, 1, 61, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(5, 1, 0, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(6, 1, 0, 0, HandleInterrupts);
                GPIO.qxt_std_interrupts(7, 1, 0, 0, HandleInterrupts);
            }
        }

        /// <summary>
        /// Called from the library. Every exception is caught and logged, so none propagates back
        /// into the native caller.
        /// </summary>
        internal static void HandleInterrupts(ref intHandler intHand)
        {
            try
            {
                // Stamped with local system time, not board time, unlike the Advantech path, which
                // uses the event record's time.
                var now = DateTime.Now;

                switch (intHand.interrupt)
                {
                    // The door index is the door code number minus one: DOOR_1 gives 0, through
                    // DOOR_8 giving 7. This matches the Advantech indices and DoorInfo.intrusion.
                    // DOOR_0 and DOOR_9 to DOOR_15 fall through without a dispatch.
                    case (int)QuixantEventCode.INTRUSION_DOOR_1_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 0);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_2_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 1);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_3_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 2);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_4_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 3);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_5_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 4);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_6_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 5);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_7_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 6);
                        break;
                    }
                    case (int) QuixantEventCode.INTRUSION_DOOR_8_OPEN:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 7);
                        break;
                    }

                    // The closed indices follow the same minus-one rule, so the open and closed
                    // events for a door carry equal payloads.
                    case (int)QuixantEventCode.INTRUSION_DOOR_1_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 0);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_2_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 1);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_3_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 2);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_4_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 3);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_5_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 4);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_6_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 5);
                        break;
                    }

                    case (int)QuixantEventCode.INTRUSION_DOOR_7_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 6);
                        break;
                    }

                    case (int) QuixantEventCode.INTRUSION_DOOR_8_CLOSED:
                    {
                        eventManager.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 7);
                        break;
                    }

                    // WATCHDOG_TIMER_RESET, SYSTEM_AUTO_WAKEUP and the key-removal codes have no
                    // case here, so they produce no event.
                    case (int)QuixantEventCode.AC_POWER_OFF:
                    {
                        var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERDOWN, now);
                        eventManager.dispatch(IOEventType.HARDWARE_RESET, hardwareEvent);
                        break;
                    }

                    case (int)QuixantEventCode.AC_POWER_ON:
                    {
                        var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERUP, now);
                        eventManager.dispatch(IOEventType.HARDWARE_RESET, hardwareEvent);
                        break;
                    }

                    // An alarm (the battery dropped to its last level) is reported LOW, and a warning
                    // (back from the alarm) CORRECT. The battery number is 1-based, so BATTERY_0 is
                    // reported as battery 1.
                    case (int) QuixantEventCode.BATTERY_0_WARNING:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 1, status = BatteryStatus.CORRECT});
                        break;
                    }
                    case (int) QuixantEventCode.BATTERY_0_ALARM:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 1, status = BatteryStatus.LOW});
                        break;
                    }
                    case (int) QuixantEventCode.BATTERY_1_WARNING:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 2, status = BatteryStatus.CORRECT});
                        break;
                    }
                    case (int) QuixantEventCode.BATTERY_1_ALARM:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 2, status = BatteryStatus.LOW});
                        break;
                    }
                    case (int) QuixantEventCode.BATTERY_2_WARNING:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 3, status = BatteryStatus.CORRECT});
                        break;
                    }
                    case (int) QuixantEventCode.BATTERY_2_ALARM:
                    {
                        eventManager.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE, new BatteryStatusChangeEvent {batteryNumber = 3, status = BatteryStatus.LOW});
                        break;
                    }
                    // A micro restart is reported as a tamper with no door identity.
                    case (int) QuixantEventCode.MICRO_RESTARTED:
                    {
                        var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, now);

                        eventManager.dispatch(IOEventType.HARDWARE_EVENT, hardwareEvent);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.EXCEPTION(LogCategory.HARDWARE, ex, "FAILED INSIDE QXT CALLBACK");
            }
        }

        /// <summary>
        /// Empty because handlers are installed in initialize.
        /// </summary>
        public void attach()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public void reset()
        {
        }

        public bool isAttached => true;
    }
}
