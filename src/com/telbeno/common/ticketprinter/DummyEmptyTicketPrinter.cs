/*
 * A ticket printer that accepts every print, receipt and test request, does nothing with it, and
 * raises no events. Its status is always READY with code -1, which CanPrint accepts. The config
 * from initialize is kept only for selectedConfigItem.
 */
using System;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.common.ticketprinter {
    public class DummyEmptyTicketPrinter : ITicketPrinter
    {
        static ILog logger = LoggerFactory.getLogger(typeof(DummyEmptyTicketPrinter));

        #region HALInterface
        
        public Type configClass => typeof(object);

        public String capturePort => "";
        public object selectedConfigItem { get; private set; }
        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
        }

        public void print(TicketPrinterOptions options, TicketInfo info) { }

        public void reset() { }

        public TicketPrinterStatus status()
        {
            // Returns a new value on each call, with no error message.
            return new TicketPrinterStatus(TicketPrinterStatusType.READY, -1);
        }

        public void detach(bool waitForDispose = false) { }

        public void printReceipt(TicketPrinterOptions options, TicketDropInfo info) { }

        public void printPassFail(TicketPrinterOptions options, params string[] lines) { }

        public String getVersion()
        {
            return "Version";
        }

        public void setDebugStatusCallback(Action<string> action) { }

        public void printTest(TicketPrinterOptions options) { }

        /// <summary>
        /// Both callback overloads ignore their argument, so no status text is ever reported.
        /// </summary>
        public void setDebugStatusCallback(Action<DateTime, string> action)
        {
            
        }

        public bool isAttached => true;

        public void attach() { }
        #endregion
    }
}
