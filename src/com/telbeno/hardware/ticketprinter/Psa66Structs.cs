using System;
using System.Runtime.InteropServices;


namespace com.telbeno.hardware.ticketprinter {
/// <summary>
/// These are managed mirrors of the native structs passed by ref to libpsa66. Field order, field
/// types and every FieldOffset must match the native layout, or marshalling reads and writes the
/// wrong bytes. The explicit offsets assume each Psa66Enums value takes 4 bytes. In
/// DG_PSA66_TXT_PARAMS, Attr is given 16 bytes (offsets 12 to 27) before the zoom bytes at 28.
/// Changing the size of a nested struct therefore means recomputing every offset after it.
/// </summary>
public class Psa66Structs {

    /// <summary>Barcode parameters block.</summary>
    public struct DG_PSA66_BARCODE_PARAMS {
        /// <summary>Barcode rotation.</summary>
        public Psa66Enums.DGT_PSA66_ROTATION Rotation;

        /// <summary>Narrow bar width multiplier.</summary>
        public byte uchNBarWidth;

        /// <summary>Wide bar width multiplier.</summary>
        public byte uchWBarWidth;

        /// <summary>Height of bars.</summary>
        public ushort ushHeight;

        /// <summary>Barcode additional data attribute.</summary>
        public DG_PSA66_REG_ATTR Attr;
    }

    /// <summary>Contains the batch data.</summary>
    public struct DG_PSA66_BATCH_DESC {
        /// <summary>Template ID.</summary>
        public uint uiID;

        /// <summary>Print copies nmb.</summary>
        public uint uiCopies;

        /// <summary>DG_PSA66_REGION IDs data.</summary>
        public IntPtr pRegionsData;

        /// <summary>DG_PSA66_REGION IDs data len.</summary>
        public uint uiRegionsNmb;
    }

    /// <summary>Union of serial port specifications.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DG_PSA66_COMM_PARAMS {
        /// <summary>Interface type.</summary>
        [FieldOffset(0)] public Psa66Enums.DGT_PSA66_INTERFACE Interface;

        /// <summary>Settings for serial interface.</summary>
        [FieldOffset(4)] public Psa66Structs.DG_PSA66_SERIAL_SETTINGS Settings;
    }

    /// <summary>Structure of the field bound to data from a host counter.</summary>
    public struct DG_PSA66_COUNTER_PARAMS {
        /// <summary>Value base.</summary>
        public uint dwBase;

        /// <summary>The total size of the object.</summary>
        public uint uiSize;
    }

    /// <summary>Union of Präsenter advancing parameters.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DG_PSA66_FEED {
        /// <summary>Paper position.</summary>
        [FieldOffset(0)] public Psa66Enums.DGT_PSA66_PAPER_TYPE Paper;

        /// <summary>Paper index.</summary>
        [FieldOffset(4)] public Psa66Structs.DG_PSA66_PI_PARAMS Idx;

        /// <summary>Paper control.</summary>
        [FieldOffset(4)] public Psa66Structs.DG_PSA66_PC_PARAMS Cont;
    }

    /// <summary>Line parameters.</summary>
    public struct DG_PSA66_LINE_PARAMS {
        /// <summary>Thickness.</summary>
        public byte uchThickness;
    }

    /// <summary>Paper specification block.</summary>
    public struct DG_PSA66_PAPER_SPEC {
        /// <summary>Ticket style.</summary>
        public Psa66Enums.DGT_PSA66_PAPER_TYPE Type;

        /// <summary>Top of form in mm / (1/10 mm) for ticket.</summary>
        public uint uiTopOfForm;
    }

    /// <summary>Paper control parameters.</summary>
    public struct DG_PSA66_PC_PARAMS {
        /// <summary>Distance from print bar.</summary>
        public int iDistance;
    }

    /// <summary>Paper index parameters.</summary>
    public struct DG_PSA66_PI_PARAMS {
        /// <summary>Direction.</summary>
        public Psa66Enums.DGT_PSA66_FEED_DIR Direction;

        /// <summary>Number of 20mm wide forms to advance.</summary>
        public byte uchFormNmb;
    }

    /// <summary>Template region block.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DG_PSA66_REGION {
        /// <summary>Region ID.</summary>
        [FieldOffset(0)] public uint uiID;

        /// <summary>X start point in dots.</summary>
        [FieldOffset(4)] public uint uiStartX;

        /// <summary>Y start point in dots.</summary>
        [FieldOffset(8)] public uint uiStartY;

        /// <summary>Width in dots.</summary>
        [FieldOffset(12)] public uint uiWidth;

        /// <summary>Height in dots.</summary>
        [FieldOffset(16)] public uint uiHeight;

        /// <summary>Object type.</summary>
        [FieldOffset(20)] public Psa66Enums.DGT_PSA66_OBJ_TYPE ObjectType;

        /// <summary>ImageId or pAddData.</summary>
        [FieldOffset(24)] public uint uiObjectId;

        /// <summary>Text params (variant).</summary>
        [FieldOffset(28)] public Psa66Structs.DG_PSA66_TXT_PARAMS Text;

        /// <summary>Line params (variant).</summary>
        [FieldOffset(28)] public Psa66Structs.DG_PSA66_LINE_PARAMS Line;

        /// <summary>Barcode params (variant).</summary>
        [FieldOffset(28)] public Psa66Structs.DG_PSA66_BARCODE_PARAMS Barcode;
    }

    /// <summary>Region additional data attribute.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DG_PSA66_REG_ATTR {
        /// <summary>Attribute type.</summary>
        [FieldOffset(0)] public Psa66Enums.DGT_PSA66_ATTR_TYPE AttrType;

        /// <summary>NULL terminated string that consists of DG_PSA66_STATUS field names in '%'.</summary>
        [FieldOffset(4)] public System.IntPtr pText;

        /// <summary>Data from host counter parameters.</summary>
        [FieldOffset(4)] public Psa66Structs.DG_PSA66_COUNTER_PARAMS Counter;
    }

    /// <summary>Serial port specifications.</summary>
    public struct DG_PSA66_SERIAL_SETTINGS {
        /// <summary>Baudrate.</summary>
        public Psa66Enums.DGT_PSA66_BAUDRATE BaudRate;

        /// <summary>Parity.</summary>
        public Psa66Enums.DGT_PSA66_PARITY Parity;

        /// <summary>Flow control.</summary>
        public Psa66Enums.DGT_PSA66_FLOWCTL FlowControl;

        /// <summary>Number of data bits.</summary>
        public byte uchDataBits;
    }

    /// <summary>Information about Psa66 device status.</summary>
    public struct DG_PSA66_STATUS {
        /// <summary>Module address.</summary>
        public int iAddress;

        /// <summary>Software version string.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public byte[] SoftVersion;

        /// <summary>Template ID used for the last print.</summary>
        public byte chTemplateID;

        /// <summary>Device status.</summary>
        public byte chStatus1;

        /// <summary>Device status.</summary>
        public byte chStatus2;

        /// <summary>synchro/transaction error status.</summary>
        public byte chStatus3;

        /// <summary>Source of printing request.</summary>
        public byte chStatus4;

        /// <summary>Magnetic/contactless card read status.</summary>
        public byte chStatus5;
    }

    /// <summary>Template block.</summary>
    public struct DG_PSA66_TEMPLATE {
        /// <summary>Template ID.</summary>
        public uint uiID;

        /// <summary>Paper width in dots.</summary>
        public uint uiWidth;

        /// <summary>Paper height in dots (points).</summary>
        public uint uiHeight;

        /// <summary>Pointer to region id array.</summary>
        public IntPtr pRegionIDs;

        /// <summary>Length of the id array (number of regions in the template).</summary>
        public uint uiRegionsLen;
    }

    /// <summary>Union of the text used to define the zone.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DG_PSA66_TXT_PARAMS {
        /// <summary>Character rotation.</summary>
        [FieldOffset(0)] public Psa66Enums.DGT_PSA66_ROTATION Rotation;

        /// <summary>Text alignment.</summary>
        [FieldOffset(4)] public Psa66Enums.DGT_PSA66_JUSTIFICATION Justification;

        /// <summary>Text conversion mode (only for values text).</summary>
        [FieldOffset(8)] public Psa66Enums.DGT_PSA66_TXT_MODE Mode;

        /// <summary>Text additional data attribute.</summary>
        [FieldOffset(12)] public Psa66Structs.DG_PSA66_REG_ATTR Attr;

        /// <summary>Horizontal zoom.</summary>
        [FieldOffset(28)] public byte uchFntWMult;

        /// <summary>Vertical zoom.</summary>
        [FieldOffset(29)] public byte uchFntHMult;
    }
}
}
