// Stand-in for Quixant LibNvram's NvramComponent.NVRAM (the board's battery-backed memory). No
// Quixant board is present here: every call returns NVRAMResultCode.DEVICE_NOT_PRESENT and reads
// nothing, so the storage drivers take their own error path.
namespace Quixant.LibNvram.NvramComponent
{
    public static class NVRAM
    {
        private const int NO_DEVICE = (int) NVRAMResultCode.DEVICE_NOT_PRESENT;

        public static int qxt_nvram_initEx(NVRAMDevice device)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_full_inventory(sNvramFullInventoryOut inventory)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_set_opmode(int mode, int value)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_readbyte(uint offset, ref byte data)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_writebyte(uint offset, byte data)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_readblock(uint offset, uint count, byte[] data)
        {
            return NO_DEVICE;
        }

        public static int qxt_nvram_writeblock(uint offset, uint count, byte[] data)
        {
            return NO_DEVICE;
        }
    }
}
