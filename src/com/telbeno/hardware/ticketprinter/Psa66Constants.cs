/*
 * Bit masks for the ticket printer's five status flag bytes, SFL1 to SFL5. Each constant has
 * exactly one bit set, so a flag is tested with (flagByte & mask) != 0.
 */
namespace com.telbeno.hardware.ticketprinter
{
    public class Psa66Constants
    {
        /// <summary>
        /// Groups reuse the same bit values, for example 0x20 in SFL1, SFL2, SFL3 and SFL5. A mask
        /// therefore only has meaning against its own flag byte.
        /// </summary>
        public const byte DG_PSA66_SFL1_BUSY = 0x20;
        public const byte DG_PSA66_SFL1_ERR = 0x10;
        public const byte DG_PSA66_SFL1_PLATTEN = 0x8;
        public const byte DG_PSA66_SFL1_PAPER = 0x4;
        public const byte DG_PSA66_SFL1_HEAD = 0x2;
        public const byte DG_PSA66_SFL1_VOLT = 0x1;
        public const byte DG_PSA66_SFL2_TEMP = 0x20;
        public const byte DG_PSA66_SFL2_LIBREF = 0x10;
        public const byte DG_PSA66_SFL2_PR = 0x8;
        public const byte DG_PSA66_SFL2_LIBLOAD = 0x4;
        public const byte DG_PSA66_SFL2_BUFF = 0x2;
        public const byte DG_PSA66_SFL2_JOBMEM = 0x1;
        public const byte DG_PSA66_SFL3_CMD = 0x20;
        public const byte DG_PSA66_SFL3_LIBSAVE = 0x10;
        public const byte DG_PSA66_SFL3_PRESENT = 0x8;
        public const byte DG_PSA66_SFL3_FLASH = 0x4;
        public const byte DG_PSA66_SFL3_OL_STAT = 0x2;
        public const byte DG_PSA66_SFL3_PS = 0x1;
        /// <summary>
        /// Group four defines only the low four bits, 0x01 to 0x08.
        /// </summary>
        public const byte DG_PSA66_SFL4_JNL_MODE = 0x8;
        public const byte DG_PSA66_SFL4_CUTTER = 0x4;
        public const byte DG_PSA66_SFL4_P_JAM = 0x2;
        public const byte DG_PSA66_SFL4_P_LOW = 0x1;
        public const byte DG_PSA66_SFL5_VALIDATION = 0x20;
        public const byte DG_PSA66_SFL5_TOF = 0x10;
        public const byte DG_PSA66_SFL5_XOFF = 0x8;
        public const byte DG_PSA66_SFL5_DOOR = 0x4;
        public const byte DG_PSA66_SFL5_BCODE = 0x2;
        public const byte DG_PSA66_SFL5_PWR_RST = 0x1;
    }
}
