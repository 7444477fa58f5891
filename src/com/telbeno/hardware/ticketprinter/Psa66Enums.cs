/*
 * Option types for the ticket printer's settings and commands, nested in one holder class. Every
 * enum ends with an INVALID member one past its last real value. A raw number maps to a real
 * member only when it is below that INVALID value, and for the baud rate also at least 1.
 */
namespace com.telbeno.hardware.ticketprinter
{
    /// <summary>
    /// Holds only nested types, which are used as Psa66Enums.DGT_PSA66_CUT and so on.
    /// </summary>
    public class Psa66Enums
    {


        /// <summary>
        /// Five of these enums (ATTR_TYPE, JUSTIFICATION, OBJ_TYPE, ROTATION, TXT_MODE) are
        /// uint-backed with hex literals. The rest are int-backed, so casts must use the matching
        /// underlying type.
        /// </summary>
        public enum DGT_PSA66_ATTR_TYPE : uint {
            DGT_PSA66_ATTR_TYPE_DYN = 0x0,
            DGT_PSA66_ATTR_TYPE_STORED = 0x1,
            DGT_PSA66_ATTR_TYPE_INC = 0x2,
            DGT_PSA66_ATTR_TYPE_DEC = 0x3,
            DGT_PSA66_ATTR_TYPE_INVALID = 0x4,
        };

        public enum DGT_PSA66_BATCH : int {
            DG_PSA66_BATCH_ALL = 0,
            DG_PSA66_BATCH_CURRENT = 1,
            DG_PSA66_BATCH_INVALID = 2,
        };

        /// <summary>
        /// Numbering starts at 1, so 0 is not a member. The value is a selector, not the rate:
        /// DG_PSA66_BR_9600 is 8, not 9600.
        /// </summary>
        public enum DGT_PSA66_BAUDRATE : int
        {
            DG_PSA66_BR_110 = 1,
            DG_PSA66_BR_300 = 2,
            DG_PSA66_BR_600 = 3,
            DG_PSA66_BR_1200 = 4,
            DG_PSA66_BR_1800 = 5,
            DG_PSA66_BR_2400 = 6,
            DG_PSA66_BR_4800 = 7,
            DG_PSA66_BR_9600 = 8,
            DG_PSA66_BR_19200 = 9,
            DG_PSA66_BR_38400 = 10,
            DG_PSA66_BR_57600 = 11,
            DG_PSA66_BR_INVALID = 12,
        };

        public enum DGT_PSA66_CHAR_TABLE : int {
            DG_PSA66_CH_TABLE_1 = 0,
            DG_PSA66_CH_TABLE_2 = 1,
            DG_PSA66_CH_TABLE_3 = 2,
            DG_PSA66_CH_TABLE_4 = 3,
            DG_PSA66_CH_TABLE_INVALID = 4,
        };

        /// <summary>
        /// Values 0 to 4 are ordinals. They are not the codes of the control characters the members
        /// are named after.
        /// </summary>
        public enum DGT_PSA66_CMD : int {
            DG_PSA66_CMD_FF = 0,
            DG_PSA66_CMD_HT = 1,
            DG_PSA66_CMD_LF = 2,
            DG_PSA66_CMD_VT = 3,
            DG_PSA66_CMD_CR = 4,
            DG_PSA66_CMD_INVALID = 5,
        };

        public enum DGT_PSA66_COMPRESSION_MODE : int {
            DG_PSA66_CM_UNCOMPRESSED = 0,
            DG_PSA66_CM_COMPRESSED = 1,
            DG_PSA66_CM_INVALID = 2,
        };

        public enum DGT_PSA66_CUT : int {
            DG_PSA66_CUT_FULL = 0,
            DG_PSA66_CUT_PARTIAL = 1,
            DG_PSA66_CUT_INVALID = 2,
        };

        public enum DGT_PSA66_FEED_DIR : int {
            DG_PSA66_FD_FORWARD = 0,
            DG_PSA66_FD_BACKWORD = 1,
            DG_PSA66_FD_INVALID = 2,
        };

        public enum DGT_PSA66_FIXED_FNT : int {
            DG_PSA66_FFNT_10_5x10 = 0,
            DG_PSA66_FFNT_10_5x12 = 1,
            DG_PSA66_FFNT_10_5x15 = 2,
            DG_PSA66_FFNT_INVALID = 3,
        };

        public enum DGT_PSA66_FLOWCTL : int {
            DG_PSA66_FC_SOFTWARE = 0,
            DG_PSA66_FC_HARDWARE = 1,
            DG_PSA66_FC_BOTH = 2,
            DG_PSA66_FC_INVALID = 3,
        };

        /// <summary>
        /// Values run 0 to 6 as plain ordinals, not bit flags. OR-ing attributes would give another
        /// member: BOLD (2) | CONDENSED (1) equals DBL_W (3).
        /// </summary>
        public enum DGT_PSA66_FNTATTR : int {
            DG_PSA66_FATTR_PROP = 0,
            DG_PSA66_FATTR_CONDENSED = 1,
            DG_PSA66_FATTR_BOLD = 2,
            DG_PSA66_FATTR_DBL_W = 3,
            DG_PSA66_FATTR_UNDERLINE = 4,
            DG_PSA66_FATTR_DBL_WL = 5,
            DG_PSA66_FATTR_DBL_H = 6,
            DGT_PSA66_FATTR_INVALID = 7,
        };

        public enum DGT_PSA66_FNT_POS : int {
            DG_PSA66_POS_SUBSCRIPT = 0,
            DG_PSA66_POS_SUPERSCRIPT = 1,
            DG_PSA66_POS_REGULAR = 2,
            DG_PSA66_POS_INVALID = 3,
        };

        /// <summary>
        /// Members run from the finest step, 1/360 inch, to the coarsest, 1/60 inch, as the value
        /// rises.
        /// </summary>
        public enum DGT_PSA66_INCH_UNITS : int {
            DG_PSA66_IUNT_1_360 = 0,
            DG_PSA66_IUNT_1_180 = 1,
            DG_PSA66_IUNT_1_120 = 2,
            DG_PSA66_IUNT_1_90 = 3,
            DG_PSA66_IUNT_1_72 = 4,
            DG_PSA66_IUNT_1_60 = 5,
            DG_PSA66_IUNT_INVALID = 6,
        };

        public enum DGT_PSA66_INTERFACE : int {
            DG_PSA66_IF_SERIAL = 0,
            DG_PSA66_IF_PARALLEL = 1,
            DG_PSA66_IF_INVALID = 2,
        };

        public enum DGT_PSA66_JUSTIFICATION : uint {
            DG_PSA66_JUST_LEFT = 0x0,
            DG_PSA66_JUST_CENTRE = 0x1,
            DG_PSA66_JUST_RIGHT = 0x2,
            DG_PSA66_JUST_INVALID = 0x3,
        };

        public enum DGT_PSA66_MARGIN : int {
            DG_PSA66_MGN_LEFT = 0,
            DG_PSA66_MGN_RIGHT = 1,
            DG_PSA66_MGN_INVALID = 2,
        };

        public enum DGT_PSA66_MODE : int
        {
            DG_PSA66_MODE_LINE = 0,
            DG_PSA66_MODE_PAGE = 1,
            DG_PSA66_MODE_GRAPHICS = 2,
            DG_PSA66_MODE_INVALID = 3,
        };

        public enum DGT_PSA66_OBJ_TYPE : uint {
            DG_PSA66_OBJ_TEXT = 0x0,
            DG_PSA66_OBJ_LINE = 0x1,
            DG_PSA66_OBJ_GRAPHICS = 0x2,
            DG_PSA66_OBJ_BARCODE = 0x3,
            DG_PSA66_OBJ_INVALID = 0x4,
        };

        public enum DGT_PSA66_OPTION : int {
            DG_PSA66_OP_PAGE_BRK = 0,
            DG_PSA66_OP_CTRL_CODES = 1,
            DG_PSA66_OP_INVALID = 2,
        };

        /// <summary>
        /// The first member is spelled G_PSA66_OPM_ONLINE, and code must reference it by that exact
        /// name.
        /// </summary>
        public enum DGT_PSA66_OP_MODE : int {
            G_PSA66_OPM_ONLINE = 0,
            DG_PSA66_OPM_ONDEMAND = 1,
            DG_PSA66_OPM_AUTODEMAND = 2,
            DG_PSA66_OPM_INVALID = 3,
        };

        public enum DGT_PSA66_PAPER_JAM : int {
            DG_PSA66_PJ_IGNORE = 0,
            DG_PSA66_PJ_SUSPEND = 1,
            DG_PSA66_PJ_INVALID = 2,
        };

        public enum DGT_PSA66_PAPER_TYPE : int
        {
            DG_PSA66_PT_CONT = 0,
            DG_PSA66_PT_CONT_2PLY = 1,
            DG_PSA66_PT_CONT_LBL = 2,
            DG_PSA66_PT_IDX_LBL = 3,
            DG_PSA66_PT_IDX_2PLY = 4,
            DG_PSA66_PT_IDX = 5,
            DG_PSA66_PT_INVALID = 6,
        };

        public enum DGT_PSA66_PARITY : int {
            DG_PSA66_PRT_NONE = 0,
            DG_PSA66_PRT_EVEN = 1,
            DG_PSA66_PRT_INVALID = 2,
        };

        /// <summary>
        /// One value chooses both axis and mode: 0 and 1 are vertical, 2 and 3 are horizontal. Its
        /// sentinel is named DG_PSA66_INVALID.
        /// </summary>
        public enum DGT_PSA66_POSITION : int {
            DG_PSA66_V_ABSOLUTE = 0,
            DG_PSA66_V_RELATIVE = 1,
            DG_PSA66_H_ABSOLUTE = 2,
            DG_PSA66_H_RELATIVE = 3,
            DG_PSA66_INVALID = 4,
        };

        /// <summary>
        /// Value 0 selects 180 and value 1 selects 360, not the numbers themselves.
        /// </summary>
        public enum DGT_PSA66_RESOLUTION : int {
            DG_PSA66_RES_180 = 0,
            DG_PSA66_RES_360 = 1,
            DG_PSA66_RES_INVALID = 2,
        };

        /// <summary>
        /// Each step is a quarter turn, so the value times 90 gives degrees: ROT_270 is 3, and 3 ×
        /// 90 = 270.
        /// </summary>
        public enum DGT_PSA66_ROTATION : uint {
            DG_PSA66_ROT_0 = 0x0,
            DG_PSA66_ROT_90 = 0x1,
            DG_PSA66_ROT_180 = 0x2,
            DG_PSA66_ROT_270 = 0x3,
            DG_PSA66_ROT_INVALID = 0x4,
        };

        public enum DGT_PSA66_SLP_MODE : int {
            DG_PSA66_SLP_DISABLE = 0,
            DG_PSA66_SLP_KEY_DISABLE = 1,
            DG_PSA66_SLP_KEY_ENABLE = 2,
            DG_PSA66_SLP_INVALID = 3,
        };

        /// <summary>
        /// Plain on/off switch, where DISABLE is 0 and ENABLE is 1.
        /// </summary>
        public enum DGT_PSA66_STATE : int {
            DG_PSA66_STATE_DISABLE = 0,
            DG_PSA66_STATE_ENABLE = 1,
            DG_PSA66_STATE_INVALID = 2,
        };

        public enum DGT_PSA66_TAG : int {
            DG_PSA66_TAG_TCL = 0,
            DG_PSA66_TAG_OEM = 1,
            DG_PSA66_TAG_INVALID = 2,
        };

        public enum DGT_PSA66_TXT_MODE : uint {
            DGT_PSA66_TXT_NORMAL = 0x0,
            DGT_PSA66_TXT_INVERSE = 0x1,
            DGT_PSA66_TXT_INVALID = 0x2,
        };

        /// <summary>
        /// DEFINED (2) sits beside the inch and line units and is chosen by the same ordinal
        /// scheme.
        /// </summary>
        public enum DGT_PSA66_UNITS : int {
            DG_PSA66_UNT_INCH = 0,
            DG_PSA66_UNT_LINE = 1,
            DG_PSA66_UNT_DEFINED = 2,
            DG_PSA66_UNT_INVALID = 3,
        };


    }
}
