/*
 * Declares the packed structs passed by ref to the native ID003 wrapper. Sequential layout with
 * Pack = 1 keeps the fields in declaration order with no padding, so each struct must match the
 * native layout byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.billacceptor
{
    public class ID003Enums
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_BARCODE_FORMAT
        {
            public byte Format;
            public byte Width;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_CURRENCY
        {
            public byte Escrow;
            public byte Country;
            public byte Denomination;
            public byte DenomMultiplier;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_ENABLED_DENOMINATIONS
        {
            public byte Denominations;
            public byte Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_OPTIONS
        {
            public byte Options;
            public byte Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_SECURITY
        {
            public byte Setting;
            public byte Reserved;
        }

        /// <summary>
        /// A zeroed struct has StatusCode 0 and a null x_data. internalGetStatus relies on the zero
        /// code for change detection and checks for the null before formatting.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct DG_ID003_STATUS
        {
            public byte StatusCode;
            public byte Data;
            /// <summary>
            /// Marshals as a fixed 20-byte inline array; only the first x_data_len bytes are read
            /// for barcode and debug text.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] x_data;
            public Int32 x_data_len;
        }

    }
}
