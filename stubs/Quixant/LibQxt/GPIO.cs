// Stand-in for Quixant LibQxt's GPIOComponent.GPIO (device start-up, digital I/O, debounce and
// interrupts of the Quixant board). No Quixant board is present here: every call that needs the
// board throws, so the drivers take their own error path.
using System.IO;

namespace Quixant.LibQxt.GPIOComponent
{
    public static class GPIO
    {
        internal const string NO_BOARD = "no Quixant board present";

        public static void qxt_device_initEx()
        {
            throw new IOException(NO_BOARD);
        }

        public static byte qxt_dio_readbyte(uint port)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxt_dio_writebyte(uint port, byte data)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxt_debounce_setup(uint port, byte mask)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxt_debounce_setResolution(uint resolution)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxt_std_interrupts(uint index, uint enable, uint mask, uint flags, InterruptHandler handler)
        {
            throw new IOException(NO_BOARD);
        }
    }
}
