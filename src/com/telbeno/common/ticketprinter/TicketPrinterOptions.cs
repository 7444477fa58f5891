/*
 * Print options; printTimeout is in milliseconds, and the simulator uses it as its print timer
 * interval, 30 seconds by default.
 */
using System;

namespace com.telbeno.common.ticketprinter
{
    public class TicketPrinterOptions
    {
        public Int32 printTimeout = 30000;
    }
}
