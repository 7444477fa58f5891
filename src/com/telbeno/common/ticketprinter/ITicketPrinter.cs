/*
 * Ticket printer contract: reports status and version, and prints tickets, drop receipts, a test
 * ticket and pass/fail lines, each under caller-given options.
 */
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.model;

namespace com.telbeno.common.ticketprinter {

    public interface ITicketPrinter : HALSerialInterface
    {
        TicketPrinterStatus status(); 

        string getVersion();

        void printReceipt(TicketPrinterOptions options, TicketDropInfo info);

        void print(TicketPrinterOptions options, TicketInfo info);
        void printPassFail(TicketPrinterOptions options, params string[] lines);

        void printTest(TicketPrinterOptions options);
    }

}
