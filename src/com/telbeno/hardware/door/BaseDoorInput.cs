/*
 * Tracks the configured doors from a byte of intrusion bits that a subclass reads from hardware.
 * attach starts a background thread that polls every 500 ms, and it also subscribes to intrusion
 * events so that a change is picked up at once. Both paths go through readCurrentStateAndUpdate,
 * which recomputes the door states only when the byte differs from the last one read. A door is
 * open when its bit XOR its invert flag is true. Each flip dispatches EVENT_DOOR_OPEN or
 * EVENT_DOOR_CLOSED with the door's type string. initialize must run before attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.telbeno.common.door;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.model;
using UnityEngine.Profiling;

namespace com.telbeno.hardware.door
{
    public abstract class BaseDoorInput : IDoorsInput, HALInterface
    {
        public class DoorConfig
        {
            public class DoorInfo
            {
                public string type { get; set; }

                /// <summary>
                /// Unknown or null type strings give null, and initialize then throws when it reads
                /// .Value.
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
                            default:
                                return null;
                        }
                    }
                }

                public int intrusion;
                public bool invert;
                public bool open;
                public byte mask;
            }

            public DoorInfo[] doors;
            public bool intrusionHackEnabled;
            /// <summary>
            /// With these defaults (mask 1, invert true), the logic door reads open while bit 0 is
            /// clear.
            /// </summary>
            public int intrusionHackMask = 1;
            public bool intrusionHackInvert = true;
        }

        private IOEventManager eventManager;
        private Thread doorChecker;
        private bool running = true;
        /// <summary>
        /// Filled by initialize with one entry per door type; isOpen looks doors up here.
        /// </summary>
        private Dictionary<DoorType, DoorConfig.DoorInfo> map = new Dictionary<DoorType, DoorConfig.DoorInfo>();
        private DoorConfig _config;

        /// <summary>
        /// Starts at 0, so a first read of 0 counts as unchanged; attach computes the doors anyway.
        /// </summary>
        public int currentIntrusionState = 0;
        private bool _changed;

        public abstract byte readIntrusionPorts();

        public Type configClass => typeof(DoorConfig);

        public object selectedConfigItem => _config;

        public virtual void initialize(IOEventManager eventManager, object cfg)
        {
            this.eventManager = eventManager;
            this._config = (DoorConfig) cfg;
            foreach (var info in _config.doors)
            {
                // Turns the bit index into a mask; for example, intrusion 3 gives 8. An index of 8
                // or more shifts past the byte and the cast leaves 0, so no bit of the port ever
                // affects that door.
                info.mask = (byte) (1 << info.intrusion);
                // A second door with the same type throws ArgumentException.
                map.Add(info.doorType.Value, info);
            }
        }

        private void OnHandle()
        {
            CustomSampler.Create($"Base Door Input");
            try
            {
                // detach clears running and interrupts the sleep, and the catch lets the thread
                // end without an error.
                while (running)
                {
                    readCurrentStateAndUpdate();
                    Thread.Sleep(500);
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            Profiler.EndThreadProfiling();
        }


        private void readCurrentStateAndUpdate()
        {
            var ports = readIntrusionPorts();
            // _changed is set here and cleared only by changedSinceLastCall.
            if (currentIntrusionState != ports)
            {
                this._changed = true;
                currentIntrusionState = ports;
                updateDoorStates();
            }
        }

        void updateDoorStates()
        {
            // Reached from both the poll thread and OnIOEvent, so the lock keeps one pass over the
            // doors at a time.
            lock (this)
            {
                byte intrusionByte = Convert.ToByte(currentIntrusionState);
                foreach (var doorInfo in _config.doors)
                {
                    bool wasOpen = doorInfo.open;

                    bool isOpen;
                    if (_config.intrusionHackEnabled && doorInfo.doorType.Value == DoorType.LOGIC)
                    {
                        // Example: intrusionByte 0x04 with mask 1 and invert true: the bit is
                        // clear, which gives false, and XOR true makes the door open.
                        isOpen = ((intrusionByte & (byte) _config.intrusionHackMask) != 0) ^ _config.intrusionHackInvert;
                    }
                    else
                    {
                        // Example: mask 4 and intrusionByte 0x05: the bit is set, which gives
                        // true; with invert the door counts as closed.
                        isOpen = ((intrusionByte & doorInfo.mask) != 0) ^ doorInfo.invert;
                    }
                    // Only flips are dispatched, so a door that did not change stays silent even
                    // when other bits changed.
                    if (wasOpen != isOpen)
                    {
                        doorInfo.open = isOpen;
                        eventManager.dispatch(doorInfo.open ? IOEventType.EVENT_DOOR_OPEN : IOEventType.EVENT_DOOR_CLOSED, doorInfo.type);
                    }
                }
            }            
        }

        /// <summary>
        /// ioEvent.Data is the door index dispatched by the event classes. The port is re-read at once
        /// instead of waiting up to 500 ms for the next poll.
        /// </summary>
        void OnIOEvent(IOEvent ioEvent)
        {
            switch (ioEvent.EventType)
            {
                case IOEventType.EVENT_INTRUSION_OPEN:
                {
                    int port = (int)ioEvent.Data;
                    // Takes the first door configured on that index. When none matches, only the
                    // re-read below happens.
                    var door = _config.doors.FirstOrDefault(it => it.intrusion == port);
                    if (door != null)
                    {
                        eventManager.dispatch(IOEventType.EVENT_SIMULATE_DOOR_OPEN, door.type);
                    }

                    readCurrentStateAndUpdate();
                    break;
                }

                case IOEventType.EVENT_INTRUSION_CLOSED:
                {
                    int port = (int)ioEvent.Data;
                    var door = _config.doors.FirstOrDefault(it => it.intrusion == port);
                    if (door != null)
                    {
                        eventManager.dispatch(IOEventType.EVENT_SIMULATE_DOOR_CLOSE, door.type);
                    }

                    readCurrentStateAndUpdate();
                    break;
                }
            }
        }

        public bool changedSinceLastCall()
        {
            // Read and clear: several changes between two calls still report a single true.
            if (_changed)
            {
                _changed = false;
                return true;
            }

            return false;
        }

        public bool isOpen(DoorType door)
        {
            // Throws KeyNotFoundException for a door type that is not configured.
            return map[door].open;
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
            eventManager.unregisterCallback(OnIOEvent);
            running = false;
            if (doorChecker != null)
            {
                doorChecker.Interrupt();
            }

            doorChecker = null;
        }

        public bool isAttached => true;

        public void attach()
        {
            // The callback is registered and the state read before the thread starts, so the door
            // states are set before polling begins.
            eventManager.registerCallback(OnIOEvent);
            readCurrentStateAndUpdate();
            updateDoorStates();
            doorChecker = new Thread(OnHandle);
            // A background thread, so the poll loop does not keep the process alive.
            doorChecker.IsBackground = true;
            doorChecker.Start();
        }
    }
}
