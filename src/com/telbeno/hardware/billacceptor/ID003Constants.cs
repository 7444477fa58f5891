/*
 * Holds the ID003 protocol byte values used with the native wrapper: reply bytes, command, setting
 * and request codes, option bit flags, and the DGI003_STATUS enum. The enum's values appear in
 * DG_ID003_STATUS.StatusCode and, for failures, in its Data byte. ID003BillAcceptor compares reply
 * bytes with DGI003_REPLY_ACK, casts status bytes to the enum and names them with Enum.GetName.
 */
namespace com.telbeno.hardware.billacceptor
{
    public class ID003Constants
    {
        public const byte DGI003_REPLY_ACK = 0x50;  // Command successful
        /// <summary>
        /// Has the same value (0x4B) as ERROR_INVALID_COMMAND in DGI003_STATUS.
        /// </summary>
        public const byte DGI003_REPLY_INVALID_COMMAND = 0x4B;

        // General commands
        public const byte DGI003_CMD_STATUS_REQUEST = 0x11;
        /// <summary>
        /// Command codes 0x40 to 0x45 share numbers with POWER_ and ERROR_ status codes (POWER_UP
        /// is also 0x40), so a byte must be read in light of whether it is sent or received.
        /// </summary>
        public const byte DGI003_CMD_RESET = 0x40;
        public const byte DGI003_CMD_STACK_1 = 0x41;
        public const byte DGI003_CMD_STACK_2 = 0x42;
        public const byte DGI003_CMD_RETURN = 0x43;
        public const byte DGI003_CMD_HOLD = 0x44;
        public const byte DGI003_CMD_WAIT = 0x45;
        public const byte DGI003_CMD_PROGRAM_SIG = 0xDC;

        // Setting commands
        public const byte DGI003_SET_ENABLE = 0xC0;
        public const byte DGI003_SET_SECURITY = 0xC1;
        public const byte DGI003_SET_COMMUNICATION_MODE = 0xC2;
        public const byte DGI003_SET_INHIBIT = 0xC3;
        public const byte DGI003_SET_DIRECTION = 0xC4;
        public const byte DGI003_SET_OPTIONAL_FUN = 0xC5;
        public const byte DGI003_SET_BARCODE_FUN = 0xC6;
        public const byte DGI003_SET_BAR_INHIBIT = 0xC7;

        // Request commands
        public const byte DGI003_REQ_ENABLE = 0x80;
        public const byte DGI003_REQ_SECURITY = 0x81;
        public const byte DGI003_REQ_COMMUNICATION_MODE = 0x82;
        public const byte DGI003_REQ_INHIBIT = 0x83;
        public const byte DGI003_REQ_DIRECTION = 0x84;
        public const byte DGI003_REQ_OPTIONAL_FUN = 0x85;
        public const byte DGI003_REQ_BARCODE_FUN = 0x86;
        public const byte DGI003_REQ_BAR_INHIBIT = 0x87;
        public const byte DGI003_REQ_VERSION = 0x88;
        public const byte DGI003_REQ_BOOT_VERSION = 0x89;
        public const byte DGI003_REQ_CURRENCY_ASSIGN = 0x8A;

        /* Status flags; DGI003_FLAG_CURRENCY_INHIBIT and DGI003_FLAG_BARCODE_INHIBIT are for DG_ID003_OPTIONS.Options only. 
         * Therefore they overlap with a value in DG_ID003_SECURITY.Setting. Be aware of the case you are using.
         */
        public const byte DGID003_FLAG_CURRENCY_INHIBIT = 0x01;
        /// <summary>
        /// tryToEnableBarcodeSupport reads the inhibit byte back and treats barcode as supported
        /// only when this bit is clear.
        /// </summary>
        public const byte DGID003_FLAG_BARCODE_INHIBIT = 0x02;

        public const byte DGID003_FLAG_HANGING_ENABLED = 0x01;
        public const byte DGID003_FLAG_POWER_ENABLED = 0x02;

        /// <summary>
        /// Equals the OR of the four face flags below: 0x01 | 0x02 | 0x04 | 0x08 = 0x0F.
        /// </summary>
        public const byte DGID003_FLAG_DIRECTIONS_MASK = 0x0F;
        public const byte DGID003_FLAG_FACEU_LEFTF = 0x01;
        public const byte DGID003_FLAG_FACEU_RIGHTF = 0x02;
        public const byte DGID003_FLAG_FACED_LEFTF = 0x04;
        public const byte DGID003_FLAG_FACED_RIGHTF = 0x08;

        /// <summary>
        /// Passed to id003_set_inhibit_settings to enable acceptance; passing 0 disables it.
        /// </summary>
        public const byte DGID003_FLAG_ACCEPTOR_ENABLED = 0x01;

        public const byte DGID003_POLLED_COM = 0x00;
        public const byte DGID003_INTERRUPT1_COM = 0x01;
        public const byte DGID003_INTERRUPT2_COM = 0x02;

        /// <summary>
        /// Byte-based, so a raw StatusCode byte casts straight to it. A byte without a member still
        /// casts but has no name, so statusName formats it as undefined and OnHandle sends it to
        /// its default branch (BUSY). ERROR_INVALID_COMMAND and the PROGRAM_SIG codes also reach
        /// that default branch.
        /// </summary>
        public enum DGI003_STATUS : byte
        {
            STATUS_ENABLED = 0x11,                  // 17
            STATUS_ACCEPTING = 0x12,                // 18
            STATUS_ESCROW = 0x13,                   // 19
            STATUS_STACKING = 0x14,                 // 20
            STATUS_VEND_VALID = 0x15,               // 21
            STATUS_STACKED = 0x16,                  // 22
            STATUS_REJECTING = 0x17,                // 23
            STATUS_RETURNING = 0x18,                // 24
            STATUS_HOLDING = 0x19,                  // 25
            STATUS_DISABLED = 0x1A,                 // 26
            STATUS_INITIALISING = 0x1B,             // 27
            STATUS_PROGRAM_SIG_BUSY = 0xDE,         // 222
            STATUS_PROGRAM_SIG_END = 0xDF,          // 223

            POWER_UP = 0x40,                        // 64
            POWER_BILL_IN_ACCEPTOR = 0x41,          // 65
            POWER_BILL_IN_STACKER = 0x42,           // 66
            ERROR_STACKER_FULL = 0x43,              // 67
            ERROR_STACKER_OPEN = 0x44,              // 68
            ERROR_JAM_IN_ACCEPTOR = 0x45,           // 69
            ERROR_JAM_IN_STACKER = 0x46,            // 70
            ERROR_PAUSE = 0x47,                     // 71
            ERROR_CHEATED = 0x48,                   // 72
            ERROR_FAILURE = 0x49,                   // 73  //0x4A this error could put  bill acceptor in a weird state, all error(s) are available on status Data field
            ERROR_COMMUNICATION_ERROR = 0x4A,       // 74
            ERROR_INVALID_COMMAND = 0x4B,           // 75

            /// <summary>
            /// FAILURE_ values arrive in the Data byte of an ERROR_FAILURE status, and statusName
            /// resolves them through this enum.
            /// </summary>
            FAILURE_STACK_MOTOR_FAULT = 0xA2,       // 162
            FAILURE_TRANS_SPEED_FAULT = 0xA5,       // 165
            FAILURE_TRANS_MOTOR_FAULT = 0xA6,       // 166
            FAILURE_SOLENOID_FAULT = 0xA8,          // 168
            FAILURE_PB_UNIT_FAULT = 0xA9,           // 169
            FAILURE_CAN_NOT_RDY = 0xAB,             // 171
            FAILURE_HEAD_REMOVE = 0xAF,             // 175
            FAILURE_BOOT_ROM_FAULT = 0xB0,          // 176
            FAILURE_EXT_ROM_FAULT = 0xB1,           // 177
            FAILURE_ROM_FAULT = 0xB2,               // 178
            FAILURE_EXT_ROM_WRT_FAULT = 0xB3,       // 179            
        }
    }
}
