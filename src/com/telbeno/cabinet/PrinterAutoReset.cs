/*
 * Polls the ticket printer every half second and resets it once it has stayed in a generic error
 * for over a minute. enteredInErrorState and errorStateStartTime time the current error spell, and
 * resetAttempts caps resets until the printer reports READY again.
 */
using System;
using System.Threading;
using com.telbeno.common.log;

namespace com.telbeno.cabinet
{
    public class PrinterAutoReset : Sender
    {
        public static PrinterAutoReset instance = new PrinterAutoReset();

        private static readonly ILog logger = LoggerFactory.getLogger(typeof(PrinterAutoReset));

        public bool enteredInErrorState;
        public DateTime errorStateStartTime;
        /// <summary>
        /// Counts resets since the last READY status; it is checked with &lt;= 5, so counts 0
        /// through 5 allow up to six resets before READY is seen again.
        /// </summary>
        public int resetAttempts;

        public PrinterAutoReset()
        {
            threadName = "Printer Auto Reset Thread";
        }

        public override void SenderLoop()
        {
            Thread.Sleep(500);
            try
            {
                if (Cabinet.HAL.isHardwareInitialized)
                {
                    var printerStatus = Cabinet.HAL.ticketprinter.status();

                    if (printerStatus.type == com.telbeno.common.io.TicketPrinterStatusType.READY)
                        resetAttempts = 0;

                    // Any status other than ERROR_GENERIC, or reaching the cap, takes the else
                    // branch and clears the timer, so the next error starts a fresh 60 s wait.
                    var shouldTryResetPrinter = printerStatus.type == com.telbeno.common.io.TicketPrinterStatusType.ERROR_GENERIC;
                    var belowMaxResetAttempts = resetAttempts <= 5;
                    if (shouldTryResetPrinter && belowMaxResetAttempts)
                    {
                        if (!enteredInErrorState)
                        {
                            enteredInErrorState = true;
                            errorStateStartTime = DateTime.Now;
                        }

                        if ((DateTime.Now - errorStateStartTime).TotalSeconds > 60)
                        {
                            logger.DEBUG(LogCategory.TICKET, $"Printer in error state for 1 minute, trying to reset it. Attempt {resetAttempts}");
                            Cabinet.HAL.ticketprinter.reset();
                            // Clearing the flag restarts the timer on the next pass, so a printer
                            // still in error after a reset waits another full minute before the
                            // next attempt.
                            enteredInErrorState = false;
                            resetAttempts += 1;
                        }
                    }
                    else
                    {
                        enteredInErrorState = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception type name is logged; the 5 s pause slows retries while
                // hardware access keeps failing.
                logger.ERROR(LogCategory.TICKET, "Error: ", e.GetType().Name);
                Thread.Sleep(5000);
            }
        }
    }
}
