/*
 * Mirrors, field for field, a native interrupt event record that an IRQ monitor thread hands to a
 * callback. de_type says which of the two payloads overlaid at offset 4 holds valid data.
 * Timestamp fields sit at fixed byte offsets after the payload.
 */
using System;
using System.Runtime.InteropServices;
using UInt32 = System.UInt32;

namespace com.telbeno.hardware.events
{
    /* If new interrupt event is arrived, IRQ Monitor Thread yields this data structure through callback function */
    [StructLayout(LayoutKind.Explicit)]
    public struct dpci_event
    {
        /// <summary>
        /// ToString matches de_type against these codes exactly, so a combined value such as 3 (DIO
        /// plus IDLP) prints "UNKNOWN TYPE".
        /// </summary>
        private const UInt32 DPCI_EVT_NO_EVENT = 0;
        private const UInt32 DPCI_EVT_DIO = 1;
        private const UInt32 DPCI_EVT_IDLP = 2;
        private const UInt32 DPCI_EVT_SIGCHG = 4;
        private const UInt32 DPCI_EVT_TEMP = 8;

        [FieldOffset(0)]
        public UInt32 de_type;

        /// <summary>
        /// dio_event and idlpEvent share offset 4, so writing one overwrites the other; read only
        /// the one that de_type names.
        /// </summary>
        [FieldOffset(4)] public dio_event dio_event;
        
        [FieldOffset(4)] public IDLPEvent idlpEvent;

        [FieldOffset(20)]
        public UInt64 de_ts;

        [FieldOffset(32)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] de_ts_str;

        [FieldOffset(64)]
        public UInt64 de_ts_delta;

        public override string ToString()
        {
            switch (this.de_type)
            {
                case DPCI_EVT_NO_EVENT: return "NO EVENT";
                case DPCI_EVT_DIO: return "DIGITAL INPUT LINE";
                // IDLP is the only type whose text includes its payload.
                case DPCI_EVT_IDLP: return "IDLP: " + this.idlpEvent.ToString();
                case DPCI_EVT_SIGCHG: return "POWER FAIL DETECT SIGNAL CHANGE";
                case DPCI_EVT_TEMP: return "TEMPERATURE SENSOR EVENT";
                default: return "UNKNOWN TYPE";
            }
        }
    }
}
