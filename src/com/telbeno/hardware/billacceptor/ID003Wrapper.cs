// Stand-in for Advantech's ID003 bill acceptor library (the id003_ calls on the Advantech board).
// No board or bill acceptor is present here: opening a link fails and every command answers
// NO_DEVICE, an error in the low 16 bits, so the drivers take their own error path. It sits in
// the part rather than in stubs/, as its calls take the part's ID003Enums records.
namespace com.telbeno.hardware.billacceptor
{
    public class ID003Wrapper
    {
        public const int NO_DEVICE = 0x10000001;

        public static int id003_open_link(string pInitString, out int piHandle)
        {
            piHandle = -1;
            return NO_DEVICE;
        }

        public static int id003_close_link(int iHandle)
        {
            return NO_DEVICE;
        }

        public static int id003_get_status(int iHandle, ref ID003Enums.DG_ID003_STATUS pStatus)
        {
            return NO_DEVICE;
        }

        public static int id003_get_version(int iHandle, byte[] pBuffer, int iBufferLen)
        {
            return NO_DEVICE;
        }

        public static int id003_get_boot_version(int iHandle, byte[] pBuffer, int iBufferLen)
        {
            return NO_DEVICE;
        }

        public static int id003_get_inhibit_settings(int iHandle, byte[] pSettings)
        {
            return NO_DEVICE;
        }

        public static int id003_set_inhibit_settings(int iHandle, byte uchSettings)
        {
            return NO_DEVICE;
        }

        public static int id003_set_barcode_format(int iHandle, ref ID003Enums.DG_ID003_BARCODE_FORMAT pFormat)
        {
            return NO_DEVICE;
        }

        public static int id003_set_currency_inhibit(int iHandle, byte uchInhibit)
        {
            return NO_DEVICE;
        }

        public static int id003_get_currency_inhibit(int iHandle, byte[] pInhibit)
        {
            return NO_DEVICE;
        }

        public static int id003_reset(int iHandle, ref byte pAnswer)
        {
            return NO_DEVICE;
        }

        public static int id003_return(int iHandle, ref byte pAnswer)
        {
            return NO_DEVICE;
        }

        public static int id003_stack_1(int iHandle, ref byte pAnswer)
        {
            return NO_DEVICE;
        }

        public static int id003_hold(int iHandle, ref byte pAnswer)
        {
            return NO_DEVICE;
        }

        public static int id003_ack(int iHandle)
        {
            return NO_DEVICE;
        }
    }
}
