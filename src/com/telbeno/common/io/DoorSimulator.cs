/*
 * Simulated door sensors on bridge device "door". The config lists doors by type text. attach
 * connects and sends those types joined with "|", so belly and main doors give "belly|main". Each
 * incoming door_open or door_closed message sets that door's open flag, raises a changed flag and
 * dispatches two events. Callers poll the result through isOpen and changedSinceLastCall.
 */
using System;
using System.Linq;
using com.telbeno.common.door;
using com.telbeno.common.hal;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.common.io
{
    public class DoorSimulator : IDoorsInput
    {
        public class DoorConfig
        {
            public class DoorInfo
            {
                public string type { set; get; }

                /// <summary>
                /// The match is exact and case-sensitive. Any other text gives null, so that door
                /// never matches a query or a status change.
                /// </summary>
                public DoorType? doorType
                {
                    get
                    {
                        switch (type)
                        {
                            case "belly":
                                return DoorType.BELLY;
                            case "cashbox":
                                return DoorType.CASHBOX;
                            case "logic":
                                return DoorType.LOGIC;
                            case "main":
                                return DoorType.MAIN;
                        }

                        return null;
                    }
                }

                public bool lastState;
                public bool open;

            }

            public DoorInfo[] doors;
        }


        private string deviceName = "door";

        private IOEventManager _eventManager;
        private DoorConfig _config;
        /// <summary>
        /// Set by every door message and cleared by changedSinceLastCall.
        /// </summary>
        private bool _changed;

        public Type configClass => typeof(DoorConfig);

        public object selectedConfigItem => _config;

        public void initialize(IOEventManager eventManager, object cfg)
        {
            _eventManager = eventManager;
            _config = (DoorConfig)cfg;
        }

        private void changeDoorStatus(DoorType type, bool open)
        {
            // First throws if no door of that type is configured; when several doors share a type,
            // only the first one changes.
            _config.doors.First(d => d.doorType == type).open = open;
            _changed = true;
        }

        public void onReceiveCommand(string[] command)
        {
            DoorType doorType;
            
            switch(command[0])
            {
                case "door_open":
                    doorType = HalUtils.toPortEnum(command[1]);
                    changeDoorStatus(doorType, true);
                    // Both events are dispatched for every message, in this order.
                    _eventManager.dispatch(IOEventType.DOOR_OPENED_EVENT, doorType);
                    _eventManager.dispatch(IOEventType.DOOR_OPENED_NOW, doorType);
                    break;
                case "door_closed":
                    doorType = HalUtils.toPortEnum(command[1]);
                    changeDoorStatus(doorType, false);
                    _eventManager.dispatch(IOEventType.DOOR_CLOSED_EVENT, doorType);
                    _eventManager.dispatch(IOEventType.DOOR_CLOSED_NOW, doorType);
                    break;
            }
        }

        /// <summary>
        /// Returns false for a door type that is not configured.
        /// </summary>
        public bool isOpen(DoorType door)
        {
            for (var i = 0; i < _config.doors.Length; i++)
            {
                var doorInfo = _config.doors[i];
                if (doorInfo.doorType == door)
                {
                    return doorInfo.open;
                }
            }
            return false;
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
            HardwareSimulatorBridge.instance.close(deviceName);
        }

        /// <summary>
        /// Read-and-clear: two door messages followed by two calls give true and then false.
        /// </summary>
        public bool changedSinceLastCall()
        {
            if (_changed)
            {
                _changed = false;
                return true;
            }

            return false;
        }

        public bool isAttached => true;
        public void attach()
        {
            string doorsTypeString = "";
            HardwareSimulatorBridge.instance.connect(deviceName, onReceiveCommand);
            for (int j = 0; j < _config.doors.Length; j++)
            {
                doorsTypeString += j == 0 ? "" : "|";
                // A door with a null type makes ToString throw here, before any config is sent.
                doorsTypeString += _config.doors[j].type.ToString();
            }
            HardwareSimulatorBridge.instance.sendCommand(deviceName, "set_config", doorsTypeString);
        }
    }
}
