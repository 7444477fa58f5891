// Stand-in for Quixant LibQxt's LPComponent.LoggingProcessor (the board's logging processor:
// intrusions, batteries, real-time clock). No Quixant board is present here: calls that report a
// result report failure, the others throw.
using System;
using System.IO;

namespace Quixant.LibQxt.LPComponent
{
    public static class LoggingProcessor
    {
        private const string NO_BOARD = "no Quixant board present";

        public static void qxtLpDefineIntrusions(INTRUSION_DEFINITIONS definitions)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxtLpReadIntrusionStatus(out uint status)
        {
            throw new IOException(NO_BOARD);
        }

        public static void qxt_battery_check(int interval, InterruptHandler handler)
        {
            throw new IOException(NO_BOARD);
        }

        public static bool qxt_rtc_getdate(out DateTime date, int clock)
        {
            date = default(DateTime);
            return false;
        }

        public static bool qxt_rtc_setdate(DateTime date, int clock)
        {
            return false;
        }
    }
}
