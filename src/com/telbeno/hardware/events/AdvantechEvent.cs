/*
 * Turns libdpci hardware events into IOEventManager dispatches. attach registers the static
 * handleEvent delegate with the native library and detach unregisters it. handleEvent sorts events
 * by type and passes IDLP events to handleIDLPEvent, which maps each known event code to one
 * dispatch. Door open and closed codes become EVENT_INTRUSION_OPEN or EVENT_INTRUSION_CLOSED with
 * a door index from 0 to 7. Tamper and intrusion codes become TAMPER_DETECTED hardware events, AC
 * power codes become HARDWARE_RESET events, and battery codes become battery status changes. The
 * manager is kept in a static field, so initialize must run before attach, and the manager from
 * the last initialize receives every event.
 */
using System;
using System.Runtime.InteropServices;
using com.telbeno.common.events;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.events
{
    public class AdvantechEvent : IEvent, HALInterface
    {
        /// <summary>
        /// Compared with dpci_event.de_type in handleEvent; events of any other type are ignored.
        /// </summary>
        private const int DPCI_EV_TYPE_IDLPEVENT = 2;
        private const int DPCI_EV_TYPE_SMBUS_ALERT = 4;
        private const int DPCI_EV_TYPE_WAKEUP = 8;

        /// <summary>
        /// Compared with IDLPEvent.eventcode in handleIDLPEvent. Each code declared here has a case
        /// there, and a code not declared here dispatches nothing.
        /// </summary>
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_CLOSED = 1;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_DROP_DOOR_CLOSED = 2;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_CLOSED = 3;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_BILL_DOOR_CLOSED = 4;
        private const int IDLP_EVENT_CODE_AC_POWER_OFF = 5;
        private const int IDLP_EVENT_CODE_AC_POWER_ON = 6;
        private const int IDLP_EVENT_CODE_INTRUSION = 7;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_TAMPERED = 8;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_OPEN = 9;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_DROP_DOOR_OPEN = 10;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_OPEN = 11;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_BILL_DOOR_OPEN = 12;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_AUX_DOOR_OPEN = 13;
        private const int IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_OPEN = 14;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_AUX_DOOR_CLOSED = 15;
        private const int IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_CLOSED = 16;
        private const int IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_ACCESSED = 18;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_TAMPERED = 19;
        private const int IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_TAMPERED = 20;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_ONE_LOW = 22;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_ONE_CHANGED_TO_NORMAL = 23;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_TWO_LOW = 24;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_TWO_CHANGED_TO_NORMAL = 25;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_THREE_LOW = 26;
        private const int IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_THREE_CHANGED_TO_NORMAL = 27;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_TAMPERED = 28;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_OPEN = 29;
        private const int IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_OPEN = 30;
        private const int IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_CLOSED = 31;
        private const int IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_CLOSED = 32;
        private const int IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_TAMPERED = 33;

        /// <summary>
        /// The signature the native library calls back with; handleEvent ignores the data pointer.
        /// </summary>
        private delegate void dpci_ev_callback_t(ref dpci_event evp, IntPtr data);

        [DllImport("libdpci.dll", EntryPoint = "dpci_ev_register_callback")]
        private static extern int dpci_ev_register_callback(dpci_ev_callback_t func, IntPtr data, ref dpci_event evp);

        [DllImport("libdpci.dll", EntryPoint = "dpci_ev_unregister_callback")]
        private static extern int dpci_ev_unregister_callback(dpci_ev_callback_t func, IntPtr data, ref dpci_event evp);

        /// <summary>
        /// The same ev and ptr values are passed to both registration and unregistration.
        /// </summary>
        private static dpci_event ev = new dpci_event();
        private static IntPtr ptr = IntPtr.Zero;
        /// <summary>
        /// Kept in a static readonly field, so one delegate instance is both registered and
        /// unregistered and stays referenced while native code can call it.
        /// </summary>
        private static readonly dpci_ev_callback_t callback = handleEvent;
        /// <summary>
        /// Static because handleEvent is static. It is set by initialize and read by every
        /// dispatch, so it is null until initialize runs.
        /// </summary>
        private static IOEventManager _ioEvents;
        /// <summary>
        /// No configuration schema; cfg is stored as given.
        /// </summary>
        public Type configClass => typeof(object);

        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager ioEvents, object cfg)
        {
            selectedConfigItem = cfg;
            _ioEvents = ioEvents;
        }

        private static void handleEvent(ref dpci_event evp, IntPtr data)
        {
            switch (evp.de_type)
            {
                case DPCI_EV_TYPE_IDLPEVENT:
                    handleIDLPEvent(evp.idlpEvent);
                    break;
                case DPCI_EV_TYPE_SMBUS_ALERT:
                    // SMBus alert and wakeup both dispatch with null data.
                    _ioEvents.dispatch(IOEventType.EVENT_WD_TIMER_RESET, null);
                    break;
                case DPCI_EV_TYPE_WAKEUP:
                    _ioEvents.dispatch(IOEventType.EVENT_WAKEUP_SYSTEM, null);
                    break;
            }
        }

        private static void handleIDLPEvent(IDLPEvent idlpEvent)
        {
            // The timestamp comes from the event itself, not the current time; only the
            // HardwareEvent cases below use it.
            var eventsDateTime = HardwareUtils.convertToDateTime(idlpEvent);

            // Door indexes: generic 0, drop 1, side 2, bill 3, aux 4, operator menu 5, cash 6,
            // logic menu 7. BaseDoorInput.OnIOEvent matches this index against DoorInfo.intrusion,
            // the same number that sets a door's bit mask, so door configuration must use these
            // indexes for an event to reach the right door.
            switch (idlpEvent.eventcode)
            {
                // A general intrusion carries no door index and is reported only as a tamper, not
                // as a door opening.
                case IDLP_EVENT_CODE_INTRUSION:
                {
                    var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, hardwareEvent);

                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_OPEN:
                {
                    // The index is boxed as an int, which OnIOEvent unboxes with an (int) cast.
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 0);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_DROP_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 1);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 2);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_BILL_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 3);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_AUX_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 4);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 5);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 6);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_OPEN:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 7);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_CLOSED:
                {
                    // Closed codes reuse the indexes of the matching open codes, so each door
                    // opens and closes on one index.
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 0);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_DROP_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 1);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 2);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_BILL_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 3);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_AUX_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 4);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 5);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 6);
                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_CLOSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_CLOSED, 7);
                    break;
                }

                // An access of the operator menu door is reported as that door's intrusion.
                case IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_ACCESSED:
                {
                    _ioEvents.dispatch(IOEventType.EVENT_INTRUSION_OPEN, 5);
                    break;
                }

                // Every tamper code gives the same TAMPER_DETECTED event with no door identity, so
                // listeners cannot tell which door was tampered with.
                case IDLP_EVENT_CODE_INTRUSION_CABINET_GENERIC_DOOR_TAMPERED:
                {
                    var cabinetGenericDoorDetected =
                        new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, cabinetGenericDoorDetected);

                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_SIDE_DOOR_TAMPERED:
                {
                    var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, hardwareEvent);

                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_OPERATOR_MENU_DOOR_TAMPERED:
                {
                    var operatorMenuDoorTampered = new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, operatorMenuDoorTampered);

                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_CABINET_CASH_DOOR_TAMPERED:
                {
                    var cabinetGenericDoorDetected =
                        new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, cabinetGenericDoorDetected);

                    break;
                }
                case IDLP_EVENT_CODE_INTRUSION_LOGIC_MENU_DOOR_TAMPERED:
                {
                    var cabinetGenericDoorDetectedNow = new HardwareEvent(HardwareEvent.HardwareEventType.TAMPER_DETECTED, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_EVENT, cabinetGenericDoorDetectedNow);

                    break;
                }
                // Power changes go out as HARDWARE_RESET rather than HARDWARE_EVENT: powerdown for
                // off and powerup for on.
                case IDLP_EVENT_CODE_AC_POWER_OFF:
                {
                    var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERDOWN, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_RESET, hardwareEvent);
                    break;
                }
                case IDLP_EVENT_CODE_AC_POWER_ON:
                {
                    var hardwareEvent = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERUP, eventsDateTime);
                    _ioEvents.dispatch(IOEventType.HARDWARE_RESET, hardwareEvent);
                    break;
                }
                // Battery numbers run from 1 to 3. A low code reports LOW, and a back-to-normal
                // code reports CORRECT.
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_ONE_LOW:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 1, status = BatteryStatus.LOW});
                    break;
                }
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_ONE_CHANGED_TO_NORMAL:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 1, status = BatteryStatus.CORRECT});
                    break;
                }
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_TWO_LOW:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 2, status = BatteryStatus.LOW});
                    break;
                }
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_TWO_CHANGED_TO_NORMAL:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 2, status = BatteryStatus.CORRECT});
                    break;
                }
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_THREE_LOW:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 3, status = BatteryStatus.LOW});
                    break;
                }
                case IDLP_EVENT_CODE_BATTERY_BATTERY_NUMBER_THREE_CHANGED_TO_NORMAL:
                {
                    _ioEvents.dispatch<BatteryStatusChangeEvent>(IOEventType.EVENT_BATTERY_STATUS_CHANGE,
                        new BatteryStatusChangeEvent() {batteryNumber = 3, status = BatteryStatus.CORRECT});
                    break;
                }
            }
        }

        public void detach(bool waitForDispose = false)
        {
            // Passes the same delegate, pointer and event struct that attach registered.
            dpci_ev_unregister_callback(callback, ptr, ref ev);
        }

        public void reset()
        {
        }

        /// <summary>
        /// Reports true whether or not the callback is registered.
        /// </summary>
        public bool isAttached => true;

        public void attach()
        {
            // Registration happens here, not in initialize, so this callback delivers no events
            // between initialize and attach.
            dpci_ev_register_callback(callback, ptr, ref ev);
        }
    }
}
