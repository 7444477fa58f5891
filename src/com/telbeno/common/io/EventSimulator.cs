/*
 * Simulated source of hardware events on bridge device "events". initialize stores the config and
 * creates any missing port state arrays from the port counts. attach connects and sends
 * "setup_inputs" with the input and output counts. Incoming messages are matched by name and
 * turned into IOEvents for battery status, temperature, a reset pair, power failure and secure
 * storage corruption; other names are ignored.
 */
using System;
using com.telbeno.common.events;
using com.telbeno.common.hal;
using com.telbeno.common.model;

namespace com.telbeno.common.io
{

    public class EventSimulator : IEvent
    {
        public class EventConfig
        {
            public int inputDigitalPorts;
            public int outputDigitalPorts;
            public int intrusion;
            public byte[] inputPortStates;
            public byte[] outputPortStates;
        }
        
        private IOEventManager eventManager;
        private EventConfig config;
        /// <summary>
        /// Protected, so a subclass can change the bridge device name used by attach and detach.
        /// </summary>
        protected string deviceName = "events";
        
        public Type configClass => typeof(EventConfig);
        
        public object selectedConfigItem { get; private set; }
        
        public virtual void initialize(IOEventManager eventManager, object config)
        {
            this.eventManager = eventManager;
            this.config = (EventConfig)config;
            selectedConfigItem = config;

            // A missing array is created zero-filled with one byte per port, so 4 input ports give
            // 4 zero bytes. An array that is already supplied is kept even if its length differs
            // from the count.
            if (this.config.inputPortStates == null)
            {
                this.config.inputPortStates = new Byte[this.config.inputDigitalPorts];
            }

            if (this.config.outputPortStates == null)
            {
                this.config.outputPortStates = new Byte[this.config.outputDigitalPorts];
            }
        }
        
        protected virtual void onReceiveCommand(string[] command)
        {
            if (command[0] == "battery_status")
            {
                var changeEvent = new BatteryStatusChangeEvent();

                // Expects the battery number, then "true" or "false" in any case; other text
                // throws, and true means CORRECT.
                changeEvent.batteryNumber = Convert.ToInt32(command[1]);
                changeEvent.status = Convert.ToBoolean(command[2]) ? BatteryStatus.CORRECT : BatteryStatus.LOW;
                
                eventManager.dispatch(new IOEvent(IOEventType.BATTERY_STATUS_CHANGED, changeEvent));
            }
            else if (command[0] == "temperature")
            {
                eventManager.dispatch(new IOEvent(IOEventType.TEMPERATURE_WARNING, null));
            }
            else if (command[0] == "reset")
            {
                // A reset produces two HARDWARE_RESET events, power-down and then power-up. Each
                // takes its own DateTime.Now, so the timestamps may differ slightly.
                HardwareEvent eventData = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERDOWN,
                    DateTime.Now);
                eventManager.dispatch(new IOEvent(IOEventType.HARDWARE_RESET, eventData));
                
                eventData = new HardwareEvent(HardwareEvent.HardwareEventType.RESET_POWERUP, DateTime.Now);
                eventManager.dispatch(new IOEvent(IOEventType.HARDWARE_RESET, eventData));
            }
            else if (command[0] == "powerfail")
            {
                eventManager.dispatch(new IOEvent(IOEventType.POWERFAIL_DETECTED, null));
            }
            else if (command[0] == "secure_storage_corrupted")
            {
                eventManager.dispatch(new IOEvent(IOEventType.SECURE_STORAGE_CORRUPTED, "<simulated event>"));
            }
        }
        
        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
            HardwareSimulatorBridge.instance.close(deviceName);
        }

        public bool isAttached => true;
        public void attach()
        {
            HardwareSimulatorBridge.instance.connect(deviceName, onReceiveCommand);
            // The counts are sent as decimal text, for example "8" and "4".
            HardwareSimulatorBridge.instance.sendCommand(deviceName, "setup_inputs",config.inputDigitalPorts.ToString(), config.outputDigitalPorts.ToString());
        }
    }
}
