/*
 * A ticket printer that is always in error: its status is ERROR_GENERIC with code -1, which
 * isHardError counts as a hard error and CanPrint rejects. Print, receipt and test requests are
 * dropped without events, and the config from initialize is kept only for selectedConfigItem.
 */
using System;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;

namespace com.telbeno.common.ticketprinter
{
    public class DummyErrorTicketPrinter : ITicketPrinter
    {
        static ILog logger = LoggerFactory.getLogger(typeof(DummyErrorTicketPrinter));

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
            // Returns a new value on each call, with errorMessage left null.
            return new TicketPrinterStatus(TicketPrinterStatusType.ERROR_GENERIC, -1);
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

        public void setDebugStatusCallback(Action<DateTime, string> action)
        {
            
        }

        public bool isAttached => true;

        public void attach() { }
        #endregion

    }
}
