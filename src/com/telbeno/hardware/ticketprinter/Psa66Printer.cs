/*
 * Controls a PSA66 ticket printer through native Psa66Wrapper calls. It offers ticket, receipt,
 * pass/fail and test printing, plus a cached printer status. After initialize stores the event
 * manager and config, attach starts a background watcher thread that wakes every 250 ms; it
 * searches for a printer until one is configured, then runs any requested reset, and otherwise
 * polls status. Each print turns its text regions into unmanaged ANSI strings, sends them as a
 * batch under a layout id, issues the FF command and reports the result as an IOEventManager
 * event. printerLock, shared with the finder, serializes print jobs, status polls and resets on
 * the handle, and two timers act as watchdogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.ticketprinter;
using com.telbeno.common.utils;
using UnityEngine.Profiling;
using Timer = System.Timers.Timer;

namespace com.telbeno.hardware.ticketprinter
{
    public class Psa66Printer: com.telbeno.common.ticketprinter.ITicketPrinter, HALSerialInterface, HALInterface
    {
        private static readonly com.telbeno.common.log.ILog logger =
            com.telbeno.common.log.LoggerFactory.getLogger(typeof(Psa66Printer));

        private TicketPrinterConfig _config;
        private TicketPrinterStatus halStatus;
        /// <summary>
        /// Last decoded raw status; updateStatus compares it with the new reading to decide whether
        /// the debug callback and status code need refreshing.
        /// </summary>
        private Psa66Structs.DG_PSA66_STATUS currentStatus;
        /// <summary>
        /// Decoded flag view of currentStatus, rebuilt by Psa66Status.update on every successful
        /// poll.
        /// </summary>
        private Psa66Status internalStatus = new Psa66Status();
        private IOEventManager _eventManager;
        /// <summary>
        /// The 30000 ms interval is only an initial value; ExceptionProtection overwrites it with
        /// options.printTimeout before every job.
        /// </summary>
        private Timer printTimer = new Timer(30000);
        /// <summary>
        /// Status watchdog: every successful poll restarts it, so it fires only after 10 seconds
        /// with no successful status while the printer is ready.
        /// </summary>
        private Timer getStatusTimer = new Timer(GET_STATUS_TIMEOUT);
        private Thread watcher;
        private Action<string> _debugStatusCallback;
        private Psa66PrinterFinder finder;
        /// <summary>
        /// Native link handle taken from the finder's result; all Psa66Wrapper calls use it and
        /// detach closes it.
        /// </summary>
        private int handle = 0;
        /// <summary>
        /// Holds the first 10 bytes of the firmware SoftVersion field from the latest successful
        /// poll; getVersion reads it.
        /// </summary>
        private byte[] _version = new byte[10];

        private const int GET_STATUS_TIMEOUT = 10000;
        /// <summary>
        /// Passed to Psa66PrinterFinder as well, so printer discovery and the print, status and
        /// reset calls here never use the link at the same time.
        /// </summary>
        private object printerLock = new object();
        /// <summary>
        /// Cleared by detach to end the watcher loop; set again by attach.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// False means the watcher searches for a printer; retryPrinterSearching and a failed reset
        /// clear it.
        /// </summary>
        private bool printerConfigured = false;
        /// <summary>
        /// True only after a reset has recovered and the layout was applied; print paths and
        /// updateStatus check it before touching the hardware.
        /// </summary>
        private bool printerReadyForCommands = false;
        /// <summary>
        /// Set by reset() and consumed by the watcher, which runs performReset on its next pass.
        /// </summary>
        private bool resetRequested = false;

        public Type configClass => typeof(TicketPrinterConfig);

        public List<string> layoutTemplates = new List<string>();

        /// <summary>
        /// Receives the native status by ref under the lock before it is copied into currentStatus.
        /// </summary>
        private Psa66Structs.DG_PSA66_STATUS tmpStatus;

        /// <summary>
        /// Config entry of the printer found by the finder; capturePort parses its init string.
        /// </summary>
        private TicketPrinterConfigItem connectedConfig;
        /// <summary>
        /// Takes the text after the first ':', then up to the first ',', then after the first '=';
        /// for an init string such as "a:port=P,b=c" the result is "P". Returns an empty string
        /// before any printer is found, and throws IndexOutOfRangeException if init lacks any of
        /// these separators.
        /// </summary>
        public string capturePort
        {
            get
            {
                if (connectedConfig == null) return "";
                return connectedConfig.init.Split(new[] { ":" }, StringSplitOptions.None)[1]
                       .Split(new[] { "," }, StringSplitOptions.None)[0].Split(new[] { "=" }, StringSplitOptions.None)[1];
            }
        }

        /// <summary>
        /// Set to the found printer's config entry once discovery succeeds and cleared to null
        /// whenever the printer is lost or detached.
        /// </summary>
        public object selectedConfigItem { get; private set; }

        /// <summary>
        /// Must run before attach, since attach hands _config to the finder and performReset reads
        /// _config.debug.
        /// </summary>
        public void initialize(IOEventManager eventManager, object cfg)
        {
            _eventManager = eventManager;
            _config = (TicketPrinterConfig)cfg;
        }

        /// <summary>
        /// Puts the driver into the searching state, wires both watchdog timers in a stopped state,
        /// and starts the background watcher that does the actual discovery and reset work.
        /// </summary>
        public void attach()
        {
            running = true;
            finder = new Psa66PrinterFinder(printerLock, _config);
            retryPrinterSearching();
            printTimer.Elapsed += cancelTimeout;
            printTimer.Stop();
            getStatusTimer.Elapsed += getStatusTimeout;
            getStatusTimer.Stop();
            watcher = new Thread(OnPrinterAvailableCheck);
            watcher.IsBackground = true;
            watcher.Start();
            logger.DEBUG(LogCategory.Psa66, "ATTACHED");
        }

        /// <summary>
        /// Clears the state flags and running first, so the watcher loop ends whether the interrupt
        /// lands in a sleep inside or outside the inner try. Then it blocks until the thread has
        /// exited and closes the native link, ignoring any error from the close. The waitForDispose
        /// argument is not read.
        /// </summary>
        public void detach(bool waitForDispose = false)
        {
            printerConfigured = false;
            selectedConfigItem = null;
            printerReadyForCommands = false;
            running = false;
            printTimer.Elapsed -= cancelTimeout;
            printTimer.Stop();
            getStatusTimer.Elapsed -= getStatusTimeout;
            getStatusTimer.Stop();
            if (watcher != null)
            {
                // Interrupt wakes the watcher from Thread.Sleep; the poll loop below waits in 10
                // ms steps until the thread has finished.
                watcher.Interrupt();
                while (watcher.IsAlive)
                {
                    Thread.Sleep(10);
                }
            }

            try
            {
                Psa66Wrapper.psa66_close_link(handle);
            }
            catch (Exception)
            {
            }

            logger.DEBUG(LogCategory.Psa66, "DETACHED");
        }

        /// <summary>
        /// Runs on a timer thread. If the printer was ready, a 10 s silence is treated as a lost
        /// printer and the driver drops back to searching.
        /// </summary>
        private void getStatusTimeout(object sender, ElapsedEventArgs e)
        {
            if (printerReadyForCommands)
            {
                logger.ERROR(LogCategory.Psa66, "GETSTATUS TIMEOUT. PRINTER NOT AVAILABLE");
                getStatusTimer.Stop();
                retryPrinterSearching();
            }
        }

        public bool isAttached => printerReadyForCommands;

        /// <summary>
        /// Watcher thread body. Each pass does one of three things in priority order: search when
        /// unconfigured, reset when one is requested, otherwise poll status. Exceptions from a pass
        /// are logged and the loop keeps going.
        /// </summary>
        private void OnPrinterAvailableCheck()
        {
            CustomSampler sampler = CustomSampler.Create("PSA 66");
            try
            {
                while (running)
                {
                    try
                    {
                        if (!printerConfigured)
                        {
                            printerSearch();
                        }
                        else if (resetRequested)
                        {
                            performReset();
                        }
                        else
                        {
                            updateStatus();
                        }
                    }
                    catch (Exception e)
                    {
                        logger.EXCEPTION(LogCategory.Psa66, e);
                    }

                    // The 250 ms pause sets the status polling rate once the printer is ready.
                    Thread.Sleep(250);
                }
            }
            catch (ThreadInterruptedException e)
            {
            }

            Profiler.EndThreadProfiling();
        }
        
        /// <summary>
        /// Stops the status watchdog while searching. On a hit it loads the layout file relative to
        /// the application base directory, publishes handle and layout under the lock and requests
        /// a reset, which the next pass performs. On a miss it waits 5 seconds before the next
        /// attempt.
        /// </summary>
        private void printerSearch()
        {
            getStatusTimer.Stop();
            logger.DEBUG(LogCategory.Psa66, "Trying to find printer");
            var availablePrinter = finder.findAvailablePrinter();
            if (availablePrinter != null)
            {
                connectedConfig = availablePrinter.config;
                List<string> layout = Psa66PrinterUtils.loadLayout(AppContext.BaseDirectory + "/" + availablePrinter.config.layout);
                lock (printerLock)
                {
                    layoutTemplates = layout;
                    handle = availablePrinter.handle;
                    printerConfigured = true;
                    selectedConfigItem = availablePrinter.config;
                    // Only flags the reset; performReset runs it on the following watcher pass,
                    // and until then printerReadyForCommands stays false.
                    reset();
                }
            }
            else
            {
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Clears the request before taking the lock, so a reset() call made while this one runs
        /// triggers another reset afterwards. After a successful reset command it polls status
        /// every 250 ms until one succeeds or GET_STATUS_TIMEOUT (10 s) passes. On recovery it
        /// applies the layout and marks the printer ready. On a timeout, a failed command or a
        /// failed layout it drops back to searching.
        /// </summary>
        private void performReset()
        {
            resetRequested = false;
            lock (printerLock)
            {
                logger.DEBUG(LogCategory.Psa66, "Performing printer reset");
                int result = Psa66Wrapper.psa66_cmd_reset(handle);
                if (isSuccess(result))
                {
                    //Wait for recovery
                    Psa66Structs.DG_PSA66_STATUS reg;
                    reg = new Psa66Structs.DG_PSA66_STATUS();
                    DateTime startTime = DateTime.Now;
                    bool recovered = false;
                    while (true)
                    {
                        var statusRes = Psa66Wrapper.psa66_req_status(handle, ref reg);
                        if (isSuccess(statusRes))
                        {
                            recovered = true;
                            break;
                        }

                        // With 250 ms sleeps this allows about 40 status attempts before giving
                        // up.
                        if (DateTime.Now - startTime > TimeSpan.FromMilliseconds(GET_STATUS_TIMEOUT))
                        {
                            // Clearing printerConfigured sends the watcher back to printerSearch
                            // on its next pass, while printerReadyForCommands remains false from
                            // reset().
                            printerConfigured = false;
                            selectedConfigItem = null;
                            logger.ERROR(LogCategory.Psa66,
                                $"Reset failed. GetStatus timeout. Waited more than 10 seconds");
                            break;
                        }
                        Thread.Sleep(250);
                    }

                    if (recovered)
                    {
                        // The printer only accepts batch jobs after the layout templates are
                        // loaded again following a reset, so readiness is set only when this
                        // succeeds.
                        bool layoutLoadResult = Psa66PrinterUtils.applyLayout(handle, layoutTemplates, _config.debug);

                        if (!layoutLoadResult)
                        {
                            logger.ERROR(LogCategory.Psa66, "Failed to apply layout after reset");
                            retryPrinterSearching();
                            return;
                        }

                        printerReadyForCommands = true;
                    }
                }
                else
                {
                    logger.ERROR(LogCategory.Psa66, "Reset failed.");
                    retryPrinterSearching();
                }
            }
        }

        /// <summary>
        /// Fires on a timer thread when a job outlasts options.printTimeout. It reports
        /// ERROR_GENERIC with code -5 as a TICKET_PRINT event whichever job was running; it does
        /// not stop the native call.
        /// </summary>
        private void cancelTimeout(object sender, ElapsedEventArgs e)
        {
            logger.ERROR(LogCategory.Psa66, "PRINT CANCEL TIMEOUT");
            printTimer.Stop();
            _eventManager.dispatch(IOEventType.TICKET_PRINT,
                new TicketPrinterStatus(TicketPrinterStatusType.ERROR_GENERIC, -5L, null));
        }

        /// <summary>
        /// Prints each line of info.lines as one region of batch layout 3, then sends the FF
        /// command. Failures are reported as PRINT_RECEIPT with a status, success as
        /// PRINT_RECEIPT_SUCCESS.
        /// </summary>
        public void printReceipt(TicketPrinterOptions options, TicketDropInfo info)
        {
            if(printerIsNotReadyToPrint()) return;

            ExceptionProtection(options, IOEventType.PRINT_RECEIPT, () =>
            {
                IntPtr ptr;
                   
                // One pointer slot per line; each slot gets its own ANSI string via alloc, and
                // printAndFreeArray frees the strings and the slot array.
                int arraySize = info.lines.Length;  
				
                // Allocate the array of char* in unmanaged memory.
                ptr = Marshal.AllocHGlobal(arraySize * IntPtr.Size);  

                for (var index = 0; index < info.lines.Length; index++)
                {
                    alloc(ptr, index, info.lines[index]);
                }

                // A failure here reports the cached status rather than polling again, unlike the
                // FF failure path below.
                var res = printAndFreeArray(3, ptr, arraySize);
                if (!isSuccess(res))
                {
                    var errStatus = status();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_RECEIPT, errStatus);
                    return;
                }

                res = Psa66Wrapper.psa66line_cmd_simple(handle, Psa66Enums.DGT_PSA66_CMD.DG_PSA66_CMD_FF);
                if (!isSuccess(res))
                {
                    var status = updateStatus();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_RECEIPT, status);
                    return;
                }

                printTimer.Stop();
                _eventManager.dispatch(IOEventType.PRINT_RECEIPT_SUCCESS, null);
            });
        }

        /// <summary>
        /// Builds the 17 regions of a cashout or jackpot ticket and prints them with layout
        /// info.layout + 1. Any other ticket type throws NotSupportedException, which
        /// ExceptionProtection turns into an ERROR_GENERIC event with code -99.
        /// </summary>
        public void print(TicketPrinterOptions options, TicketInfo info)
        {
            if(printerIsNotReadyToPrint()) return;

            ExceptionProtection(options, IOEventType.TICKET_PRINT, () =>
            {
                // The barcode is left-padded to 18 digits and grouped 2-4-4-4-4; for example
                // 123456789 becomes 000000000123456789 and then 00-0000-0001-2345-6789.
                string barcodePadded = Convert.ToString(info.barcode).PadLeft(18, '0');
                string barcodeFormatted = barcodePadded.Substring(0, 2) + "-" +
                                          barcodePadded.Substring(2, 4) + "-" +
                                          barcodePadded.Substring(6, 4) + "-" +
                                          barcodePadded.Substring(10, 4) + "-" +
                                          barcodePadded.Substring(14, 4);
                string dateFormat = info.timestamp.ToString("MM/dd/yyyy");
                string timeFormat = info.timestamp.ToString("HH:mm:ss");
                string amountDollars = MoneyUtils.centsToDollarString(info.amountInCents);
                string amountWords = MoneyUtils.centsToDollarWords(info.amountInCents);

                IntPtr ptr;
                int arraySize;
                if (info.type == TicketType.CASHOUT || info.type == TicketType.JACKPOT)
                {
                    arraySize = 17;

                    // Allocate the array of char* in unmanaged memory.
                    ptr = Marshal.AllocHGlobal(arraySize * IntPtr.Size);

                    alloc(ptr, 0, barcodeFormatted ?? "");
                    alloc(ptr, 1, "SAMPLE OPERATOR");
                    alloc(ptr, 2, info.location ?? "");
                    alloc(ptr, 3, info.charity ?? "");

                    string ticket_type = info.type == TicketType.CASHOUT ? "CASHOUT TICKET" : "JACKPOT TICKET";

                    // A reprint replaces the cashout or jackpot label with the duplicate label in
                    // region 4.
                    if (info.reprint)
                    {
                        ticket_type = "DUPLICATE TICKET";
                    }

                    alloc(ptr, 4, ticket_type);
                    alloc(ptr, 5, barcodePadded ?? "");
                    alloc(ptr, 6, "");
                    alloc(ptr, 7, barcodeFormatted ?? "");
                    alloc(ptr, 8, dateFormat ?? "");
                    alloc(ptr, 9, timeFormat ?? "");
                    alloc(ptr, 10, "");
                    alloc(ptr, 11, amountWords.ToUpper() ?? "");
                    alloc(ptr, 12, "");
                    alloc(ptr, 13, amountDollars ?? "");

                    alloc(ptr, 14, info.voidAfter ?? "");


                    alloc(ptr, 15, string.Empty);


                    alloc(ptr, 16, "Machine#" + info.machineAlias + " SN#" + info.machineSerial);
                }
                else
                {
                    throw new NotSupportedException("not implemented template");
                }

                // Layout ids are one-based on the printer side, so layout value 0 selects batch id
                // 1, the same id printTest uses.
                int res = printAndFreeArray((uint) info.layout + 1, ptr, arraySize);
                if (!isSuccess(res))
                {
                    TicketPrinterStatus errStatus = updateStatus();
                    printTimer.Stop();
                    logger.DEBUG(LogCategory.Psa66, "Print and free array failed: ", errStatus);
                    _eventManager.dispatch(IOEventType.TICKET_PRINT, errStatus);
                    return;
                }

                res = Psa66Wrapper.psa66line_cmd_simple(handle, Psa66Enums.DGT_PSA66_CMD.DG_PSA66_CMD_FF);
                if (!isSuccess(res))
                {
                    TicketPrinterStatus updatedStatus = updateStatus();
                    logger.DEBUG(LogCategory.Psa66, "Print psa66line_cmd_simple failed: ", updatedStatus);
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.TICKET_PRINT, updatedStatus);
                    return;
                }

                logger.DEBUG(LogCategory.Psa66, "Print ticket sucess: ");
                _eventManager.dispatch(IOEventType.TICKET_PRINT_SUCCESS, null);
            });
        }

        /// <summary>
        /// Encodes to ASCII and back, which turns every non-ASCII character into '?', then turns
        /// all '?' into spaces; "Café?" becomes "Caf  ". Null passes through as null.
        /// </summary>
        private string sanitize(string input)
        {
            if (input == null)
            {
                return null;
            }

            
            return string.Join("", Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes(input.ToCharArray()))).Replace("?", " ");
        }

        /// <summary>
        /// Starts the print watchdog before taking printerLock, so time spent waiting for a running
        /// reset or status poll counts toward options.printTimeout. Any exception from the job is
        /// logged and reported on the onfail event as ERROR_GENERIC with code -99, and the timer is
        /// stopped on both paths.
        /// </summary>
        private void ExceptionProtection(TicketPrinterOptions options, IOEventType onfail, Action printAction)
        {
            printTimer.Interval = options.printTimeout;
            printTimer.Start();
            try
            {
                lock (printerLock)
                {
                    printAction();
                    printTimer.Stop();
                }
            }
            catch (Exception e)
            {
                logger.ERROR(LogCategory.Psa66, e.Message);
                logger.ERROR(LogCategory.Psa66, e.StackTrace);

                printTimer.Stop();
                _eventManager.dispatch(onfail,
                    new TicketPrinterStatus(TicketPrinterStatusType.ERROR_GENERIC, -99L, null));
            }
        }

        /// <summary>
        /// Sends one batch job with uiCopies 1 and then frees every region string and the pointer
        /// array, whatever the print result, so callers must not touch the array afterwards. The
        /// native result is returned for isSuccess.
        /// </summary>
        private int printAndFreeArray(uint uiId, IntPtr array, int count)
        {
            Psa66Structs.DG_PSA66_BATCH_DESC batch = new Psa66Structs.DG_PSA66_BATCH_DESC();
            batch.uiID = uiId;
            batch.uiCopies = 1; //<<< Important

            batch.pRegionsData = array;
            batch.uiRegionsNmb = (uint) count;
            var res = Psa66Wrapper.psa66_cmd_print_batch(handle, ref batch);

            // Each slot is read back as a 64-bit value, matching how alloc wrote it.
            for (var index = 0; index < count; index++)
            {
                Marshal.FreeHGlobal(new IntPtr(Marshal.ReadInt64(new IntPtr(array.ToInt64() + index * IntPtr.Size))));
            }

            Marshal.FreeHGlobal(array);
            return res;
        }

        /// <summary>
        /// Sanitizes the text, copies it to unmanaged ANSI memory and stores the pointer as a
        /// 64-bit value in slot offset of array. printAndFreeArray releases that memory.
        /// </summary>
        private void alloc(IntPtr array, int offset, string text)
        {
            text = sanitize(text);
            IntPtr p = Marshal.StringToHGlobalAnsi(text);
            Marshal.WriteInt64(new IntPtr(array.ToInt64() + offset * IntPtr.Size), p.ToInt64());
        }

        /// <summary>
        /// Only requests the reset; the watcher thread performs it. Until it completes, the printer
        /// reports not ready for commands.
        /// </summary>
        public void reset()
        {
            resetRequested = true;
            printerReadyForCommands = false;
            logger.DEBUG(LogCategory.Psa66, "Requested to reset printer");
        }

        /// <summary>
        /// Marks the status as SEARCHING_PRINTER with code -1 and clears every readiness flag, so
        /// the watcher thread starts discovery on its next pass.
        /// </summary>
        private void retryPrinterSearching()
        {
            halStatus.type = TicketPrinterStatusType.SEARCHING_PRINTER;
            halStatus.code = -1;
            printerConfigured = false;
            selectedConfigItem = null;
            printerReadyForCommands = false;
        }

        /// <summary>
        /// Returns the cached halStatus without touching the hardware when the printer is not ready
        /// or the poll fails. A successful poll restarts the 10 s watchdog, copies the version
        /// bytes, decodes the flags and derives halStatus.type. The raw bytes are packed into
        /// halStatus.code only when they differ from the previous reading.
        /// </summary>
        public TicketPrinterStatus updateStatus()
        {
            if (!printerReadyForCommands)
            {
                logger.DEBUG(LogCategory.Psa66, "Printer not ready for comands");
                return halStatus;
            }

            int result = 0;
            lock (printerLock)
            {
                result = Psa66Wrapper.psa66_req_status(handle, ref tmpStatus);
            }


            // A failed poll leaves the watchdog running, so repeated failures for 10 seconds end
            // in getStatusTimeout and a new search.
            if (!isSuccess(result))
            {
                return halStatus;
            }
            else
            {
                getStatusTimer.Stop();
                getStatusTimer.Interval = GET_STATUS_TIMEOUT; //10 seconds
                getStatusTimer.Start();
            }

            var old = currentStatus;
            currentStatus = tmpStatus;
            Array.Copy(tmpStatus.SoftVersion, _version, _version.Length);
            internalStatus.update(currentStatus);

            // Only these twelve flags count as a generic error; flags such as systemError,
            // printerOffline and printerOpen do not change the type.
            bool ERROR = internalStatus.bufferOverflow ||
                         internalStatus.commandError ||
                         internalStatus.plattenUp ||
                         internalStatus.flashProgError ||
                         internalStatus.jobMemoryOverflow ||
                         internalStatus.libraryLoadError ||
                         internalStatus.libraryRefError ||
                         internalStatus.printLibrariesCorrupted ||
                         internalStatus.temperatureError ||
                         internalStatus.voltageError ||
                         internalStatus.headError ||
                         internalStatus.missingSupplyIndex;
            bool PLPJP = internalStatus.paperLow ||
                         internalStatus.paperOut ||
                         internalStatus.paperJam;
            bool BUSY = internalStatus.busy;

            // Later assignments win, so the priority is paper jam, then paper out, then generic
            // error, then paper low; with paperLow and paperJam both set the type is
            // ERROR_PAPER_JAM. When only busy is set, none of these lines runs and the previous
            // type is kept.
            if (internalStatus.paperLow) halStatus.type = TicketPrinterStatusType.ERROR_PAPER_LOW;
            if (ERROR) halStatus.type = TicketPrinterStatusType.ERROR_GENERIC;
            if (internalStatus.paperOut) halStatus.type = TicketPrinterStatusType.ERROR_OUT_OF_PAPER;
            if (internalStatus.paperJam) halStatus.type = TicketPrinterStatusType.ERROR_PAPER_JAM;
            if (!ERROR && !PLPJP && !BUSY) halStatus.type = TicketPrinterStatusType.READY;

            // The status bytes before the first successful poll come from the default struct
            // value.
            if (old.chStatus1 != currentStatus.chStatus1 ||
                old.chStatus2 != currentStatus.chStatus2 ||
                old.chStatus3 != currentStatus.chStatus3 ||
                old.chStatus4 != currentStatus.chStatus4 ||
                old.chStatus5 != currentStatus.chStatus5)
            {
                _debugStatusCallback?.Invoke(halStatus.type.ToString() + " - " + internalStatus.ToString());
                // chStatus1 is the lowest byte and chStatus5 sits in bits 32 to 39; busy alone
                // (chStatus1 = 0x20) gives code 0x20.
                halStatus.code = currentStatus.chStatus1 | (long) currentStatus.chStatus2 << 8 |
                                 (long) currentStatus.chStatus3 << 16 | (long) currentStatus.chStatus4 << 24 |
                                 (long) currentStatus.chStatus5 << 32;
            }

            return halStatus;
        }

        /// <summary>
        /// Cached value only; call updateStatus to query the printer.
        /// </summary>
        public TicketPrinterStatus status()
        {
            return halStatus;
        }

        /// <summary>
        /// Polls status when the cached status does not allow printing and reports it as a
        /// TICKET_PRINT event, for receipts and pass/fail prints as well as tickets.
        /// </summary>
        private bool printerIsNotReadyToPrint()
        {
            if (!status().CanPrint)
            {
                var updatedStatus = updateStatus();
                logger.DEBUG(LogCategory.Psa66, "Printer not ready: ", updatedStatus);
                printTimer.Stop();
                _eventManager.dispatch(IOEventType.TICKET_PRINT, updatedStatus);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as printReceipt but with batch layout 4; the print timer is stopped by
        /// ExceptionProtection after the job.
        /// </summary>
        public void printPassFail(TicketPrinterOptions options, params string[] lines)
        {
            if(printerIsNotReadyToPrint()) return;

            ExceptionProtection(options, IOEventType.PRINT_RECEIPT, () =>
            {
                IntPtr ptr;
                int arraySize = lines.Length;
				
                // Allocate the array of char* in unmanaged memory.
                ptr = Marshal.AllocHGlobal(arraySize * IntPtr.Size);

                for (var index = 0; index < lines.Length; index++)
                {
                    alloc(ptr, index, lines[index]);
                }

                var res = printAndFreeArray(4, ptr, arraySize);
                if (!isSuccess(res))
                {
                    var errStatus = status();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_RECEIPT, errStatus);
                    return;
                }

                res = Psa66Wrapper.psa66line_cmd_simple(handle, Psa66Enums.DGT_PSA66_CMD.DG_PSA66_CMD_FF);
                if (!isSuccess(res))
                {
                    var status = updateStatus();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_RECEIPT, status);
                    return;
                }

                _eventManager.dispatch(IOEventType.PRINT_RECEIPT_SUCCESS, null);
            });
        }

        /// <summary>
        /// Only the low 16 bits carry the error; 0x00010000 counts as success and 0x0001 as
        /// failure.
        /// </summary>
        public bool isSuccess(int result)
        {
            return (result & 0xFFFF) == 0;
        }

        /// <summary>
        /// Decodes the version bytes as ASCII and trims them; exceptions yield an empty string.
        /// </summary>
        public string getVersion()
        {
            string version = "";
            try
            {
                version = Encoding.ASCII.GetString(_version).Trim();
            }
            catch (Exception e)
            {
            }

            return version;
        }


        /// <summary>
        /// The callback receives the status type and the decoded flag list each time the raw status
        /// bytes change.
        /// </summary>
        public void setDebugStatusCallback(Action<string> debugStatusCallback)
        {
            _debugStatusCallback = debugStatusCallback;
        }

        /// <summary>
        /// Prints a fixed sample ticket with batch layout 1. It skips the readiness check, so a
        /// printer that is not ready surfaces as a failed native call rather than an early return.
        /// </summary>
        public void printTest(TicketPrinterOptions options)
        {
            ExceptionProtection(options, IOEventType.PRINT_TEST, () =>
            {
                string barcodePadded = Convert.ToString("000000000000000000").PadLeft(18, '0');
                string barcodeFormatted = barcodePadded.Substring(0, 2) + "-" +
                                          barcodePadded.Substring(2, 4) + "-" +
                                          barcodePadded.Substring(6, 4) + "-" +
                                          barcodePadded.Substring(10, 4) + "-" +
                                          barcodePadded.Substring(14, 4);
                // These regions receive the format patterns themselves as text, not a formatted
                // current date and time.
                string dateFormat = "MM/dd/yyyy";
                string timeFormat = "HH:mm:ss";
                string amountDollars = MoneyUtils.centsToDollarString(0);
                string amountWords = MoneyUtils.centsToDollarWords(0);

                IntPtr ptr;
                int arraySize;

                arraySize = 17;

                // Allocate the array of char* in unmanaged memory.
                ptr = Marshal.AllocHGlobal(arraySize * IntPtr.Size);

                alloc(ptr, 0, barcodeFormatted);
                alloc(ptr, 1, "SAMPLE OPERATOR");
                alloc(ptr, 2, "Location");
                alloc(ptr, 3, "Charity");
                alloc(ptr, 4, "TEST TICKET");
                alloc(ptr, 5, barcodePadded);
                alloc(ptr, 6, "");
                alloc(ptr, 7, barcodeFormatted);
                alloc(ptr, 8, dateFormat);
                alloc(ptr, 9, timeFormat);
                alloc(ptr, 10, "");
                alloc(ptr, 11, amountWords.ToUpper());
                alloc(ptr, 12, "");
                alloc(ptr, 13, amountDollars);
                alloc(ptr, 14, "void after"); //Hard-coded voids after
                alloc(ptr, 15, "");
                alloc(ptr, 16, "Machine#" + 0 + " SN#" + 0);

                int res = printAndFreeArray(1, ptr, arraySize);
                if (!isSuccess(res))
                {
                    TicketPrinterStatus errStatus = updateStatus();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_TEST, errStatus);
                    return;
                }

                res = Psa66Wrapper.psa66line_cmd_simple(handle, Psa66Enums.DGT_PSA66_CMD.DG_PSA66_CMD_FF);
                if (!isSuccess(res))
                {
                    TicketPrinterStatus updatedStatus = updateStatus();
                    printTimer.Stop();
                    _eventManager.dispatch(IOEventType.PRINT_TEST, updatedStatus);
                    return;
                }

                _eventManager.dispatch(IOEventType.PRINT_TEST_SUCCESS, null);
            });
        }


        /// <summary>
        /// Decoded form of the five raw status bytes; update must be called with each new reading
        /// before the flags are read.
        /// </summary>
        public class Psa66Status
        {
            public bool busy;
            public bool systemError;
            public bool plattenUp;
            public bool paperOut;
            public bool headError;
            public bool voltageError;
            public bool temperatureError;
            public bool libraryRefError;
            public bool printRegionDataError;
            public bool libraryLoadError;
            public bool bufferOverflow;
            public bool jobMemoryOverflow;
            public bool commandError;
            public bool printLibrariesCorrupted;
            public bool paperInChute;
            public bool flashProgError;
            public bool printerOffline;
            public bool missingSupplyIndex;
            public bool journalPrinting;
            public bool cutter;
            public bool paperJam;
            public bool paperLow;
            public bool validationDone;
            public bool atTopOfForm;
            public bool xoff;
            public bool printerOpen;
            public bool barcodeDataAccessed;
            public bool resetPowerUp;

            /// <summary>
            /// Bytes 1 to 3 and byte 5 each use six bits (0x01 to 0x20), while byte 4 uses only its
            /// lowest four bits.
            /// </summary>
            public void update(Psa66Structs.DG_PSA66_STATUS status)
            {
                busy = (status.chStatus1 & (0x20)) != 0;
                systemError = (status.chStatus1 & (0x10)) != 0;
                plattenUp = (status.chStatus1 & (0x08)) != 0;
                paperOut = (status.chStatus1 & (0x04)) != 0;
                headError = (status.chStatus1 & (0x02)) != 0;
                voltageError = (status.chStatus1 & (0x01)) != 0;
                temperatureError = (status.chStatus2 & (0x20)) != 0;
                libraryRefError = (status.chStatus2 & (0x10)) != 0;
                printRegionDataError = (status.chStatus2 & (0x08)) != 0;
                libraryLoadError = (status.chStatus2 & (0x04)) != 0;
                bufferOverflow = (status.chStatus2 & (0x02)) != 0;
                jobMemoryOverflow = (status.chStatus2 & (0x01)) != 0;
                commandError = (status.chStatus3 & (0x20)) != 0;
                printLibrariesCorrupted = (status.chStatus3 & (0x10)) != 0;
                paperInChute = (status.chStatus3 & (0x08)) != 0;
                flashProgError = (status.chStatus3 & (0x04)) != 0;
                printerOffline = (status.chStatus3 & (0x02)) != 0;
                missingSupplyIndex = (status.chStatus3 & (0x01)) != 0;
                journalPrinting = (status.chStatus4 & (0x08)) != 0;
                cutter = (status.chStatus4 & (0x04)) != 0;
                paperJam = (status.chStatus4 & (0x02)) != 0;
                paperLow = (status.chStatus4 & (0x01)) != 0;
                validationDone = (status.chStatus5 & (0x20)) != 0;
                atTopOfForm = (status.chStatus5 & (0x10)) != 0;
                xoff = (status.chStatus5 & (0x08)) != 0;
                printerOpen = (status.chStatus5 & (0x04)) != 0;
                barcodeDataAccessed = (status.chStatus5 & (0x02)) != 0;
                resetPowerUp = (status.chStatus5 & (0x01)) != 0;
            }

            /// <summary>
            /// Builds a comma-separated list of the fault flags, in this order, without a trailing
            /// comma; paperOut with paperJam gives "PAPER OUT,PAPER JAM", and no faults give an
            /// empty string.
            /// </summary>
            public string getErrorMessage()
            {
                StringBuilder error = new StringBuilder();
                if (paperOut) error.Append("PAPER OUT,");
                if (plattenUp) error.Append("PLATTEN UP,");
                if (headError) error.Append("HEAD,");
                if (voltageError) error.Append("VOLTAGE,");
                if (temperatureError) error.Append("TEMPERATURE,");
                if (bufferOverflow) error.Append("BUFFER OVERFLOW,");
                if (missingSupplyIndex) error.Append("MISSING INDEX,");
                if (paperJam) error.Append("PAPER JAM,");
                if (bufferOverflow) error.Append("BUFFER OVERFLOW,");
                if (jobMemoryOverflow) error.Append("JOB MEMORY OVERFLOW,");
                if (commandError) error.Append("COMMAND,");
                if (printLibrariesCorrupted) error.Append("LIBRARIES CORRUPTED,");

                if (error.Length > 0)
                {
                    error.Remove(error.Length - 1, 1);
                }

                return error.ToString();
            }

            /// <summary>
            /// Same comma-joined format as getErrorMessage, but covering nearly every flag,
            /// including state bits such as busy and top of form.
            /// </summary>
            public override string ToString()
            {
                StringBuilder error = new StringBuilder();
                if (busy) error.Append("BUSY,");
                if (systemError) error.Append("SYSTEM,");
                if (plattenUp) error.Append("PLATTEN UP,");
                if (paperOut) error.Append("PAPER OUT,");
                if (headError) error.Append("HEAD,");
                if (voltageError) error.Append("VOLTAGE,");
                if (temperatureError) error.Append("TEMPERATURE,");
                if (libraryRefError) error.Append("LIBRARY REF,");
                if (printRegionDataError) error.Append("PRINT REGION,");
                if (libraryLoadError) error.Append("LIBRARY LOAD,");
                if (bufferOverflow) error.Append("BUFFER OVERFLOW,");
                if (jobMemoryOverflow) error.Append("JOB MEMORY OVERFLOW,");
                if (commandError) error.Append("COMMAND,");
                if (printLibrariesCorrupted) error.Append("LIBRARIES CORRUPTED,");
                if (paperInChute) error.Append("PAPER IN CHUTE,");
                if (printerOffline) error.Append("OFFLINE,");
                if (missingSupplyIndex) error.Append("MISSING INDEX,");
                if (journalPrinting) error.Append("JOURNAL,");
                if (cutter) error.Append("CUTTER,");
                if (paperJam) error.Append("PAPER JAM,");
                if (paperLow) error.Append("PAPER LOW,");
                if (validationDone) error.Append("VALIDATION,");
                if (atTopOfForm) error.Append("TOP OF FORM,");
                if (xoff) error.Append("XOFF,");
                if (printerOpen) error.Append("OPEN,");
                if (resetPowerUp) error.Append("RESET POWERUP,");

                if (error.Length > 0)
                {
                    error.Remove(error.Length - 1, 1);
                }

                return error.ToString();
            }
        }


        /// <summary>
        /// Driver configuration: the candidate printers given to Psa66PrinterFinder, and a debug
        /// switch passed to applyLayout.
        /// </summary>
        public class TicketPrinterConfig
        {
            public TicketPrinterConfigItem[] printers;
            public bool debug = false;
        }

        public class TicketPrinterConfigItem
        {
            public string name;
            /// <summary>
            /// Parsed by capturePort as text after ':', cut at ',', then taken after '='.
            /// </summary>
            public string init;
            public string statuscheck = "5R";
            /// <summary>
            /// Path relative to AppContext.BaseDirectory; printerSearch loads it when this entry's
            /// printer is found.
            /// </summary>
            public string layout = "printer-support/gen2_layout.txt";
        }
    }
}
