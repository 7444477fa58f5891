/*
 * Defines native event type flags and a 16-byte dio_event layout, with two 64-bit fields at
 * offsets 0 and 8, for exchange with unmanaged code.
 */
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.events
{
    /// <summary>
    /// Each nonzero value is a distinct single bit, so values can be combined.
    /// </summary>
    enum DpciEventType
    {
        EVENT_NONE_ANY   = 0x0000,
        EVENT_DIG_IP     = 0x0001, 
        EVENT_IDLP       = 0x0002,
        EVENT_PFD        = 0x0004,
        EVENT_TS         = 0x0008
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct dio_event 
    {
        [FieldOffset(0)]
        private ulong change_mask;
        [FieldOffset(8)]
        private ulong dio_value;
    }
}
