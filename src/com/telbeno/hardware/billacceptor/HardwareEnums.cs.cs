/*
 * Bit flags say which barcode readers (top, bottom) and which read kinds (currency, barcode)
 * apply. BOTH equals TOP OR BOTTOM.
 */
using System;

namespace com.telbeno.hardware.billacceptor
{
    [Flags]
    public enum BarcodeReaders : byte
    {
        NONE   = 0b000000_00,
        TOP    = 0b000000_01,
        BOTTOM = 0b000000_10,
        BOTH   = 0b000000_11
    }

    [Flags]
    public enum BarcodeHardwareStatus : byte
    {
        NONE     = 0b000000_00,
        CURRENCY = 0b000000_01,
        BARCODE  = 0b000000_10
    }
}
