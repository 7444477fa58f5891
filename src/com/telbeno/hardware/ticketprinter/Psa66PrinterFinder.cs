/*
 * Searches the configured ticket printers, in order, for the first one that opens and passes a
 * status handshake. It also loads a text layout and sends it to a printer. Each attempt holds the
 * shared lock and opens a link with the entry's init string. It then reads the device status and,
 * when statuscheck is set, requires one listed token in the firmware version text. The handle
 * stays in candidateHandle until it is returned in an AvailablePrinter or closed by
 * disconnectCandidate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using com.telbeno.common.log;
using System.Threading;


namespace com.telbeno.hardware.ticketprinter {
    using static Psa66Printer;
    using static Psa66Structs;

    public class Psa66PrinterFinder {
        private static ILog logger = LoggerFactory.getLogger(typeof(Psa66PrinterFinder));
        private TicketPrinterConfig config;
        /// <summary>
        /// Supplied by the caller; each open and status request in findAvailablePrinter runs while
        /// holding it.
        /// </summary>
        private readonly object printerLock;

        private DG_PSA66_STATUS status;
        private byte[] _version = new byte[10];
        private string versionString;

        /// <summary>
        /// -1 means no open link; any other value is a handle from psa66_open_link.
        /// </summary>
        private int candidateHandle = -1;

        public Psa66PrinterFinder(object printerLock, TicketPrinterConfig config) {

            this.printerLock = printerLock;
            this.config = config;
        }

        /// <summary>
        /// Returns the first passing printer in config order, or null when none passes or the
        /// thread is interrupted. Each attempt then waits 500 ms, or 1000 ms after an exception, so
        /// three failing entries take at least 1.5 s.
        /// </summary>
        public AvailablePrinter findAvailablePrinter() {
            try {
                foreach (TicketPrinterConfigItem currentConfig in config.printers) {
                    try {
                        lock (printerLock) {
                            // A handle returned by an earlier successful search is still stored
                            // here, so calling this again on the same finder closes that handle
                            // first.
                            if (candidateHandle != -1) {
                                disconnectCandidate();
                            }

                            bool handshakeSuccess = false;

                            logger.DEBUG(LogCategory.PRINTER, "trying init check:" + currentConfig.statuscheck + " init:" + currentConfig.init);
                            if (Psa66PrinterUtils.isSuccess(Psa66Wrapper.psa66_open_link(currentConfig.init, out candidateHandle))) {
                                if (Psa66PrinterUtils.isSuccess(Psa66Wrapper.psa66_req_status(candidateHandle, ref status))) {
                                    // Split runs before the empty check below, so a null
                                    // statuscheck is split as an empty string.
                                    string[] requiredStatuses = (currentConfig.statuscheck ?? "").Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

                                    // A missing or empty statuscheck accepts any printer that
                                    // answers the status request.
                                    if (string.IsNullOrEmpty(currentConfig.statuscheck)) {
                                        handshakeSuccess = true;
                                    } else {
                                        // The version is the first ten bytes of SoftVersion read
                                        // as ASCII and trimmed. Tokens match as substrings, so
                                        // "A1" matches "XA12".
                                        Array.Copy(status.SoftVersion, _version, _version.Length);
                                        versionString = Encoding.ASCII.GetString(_version).Trim();
                                        if (!string.IsNullOrEmpty(versionString)) {
                                            foreach (string requiredStatus in requiredStatuses) {
                                                string trimmedRequiredStatus = requiredStatus.Trim();
                                                if (versionString.Contains(trimmedRequiredStatus)) {
                                                    handshakeSuccess = true;
                                                    break; // we find just one that we expect
                                                } else {
                                                    logger.DEBUG(LogCategory.PRINTER, "string '" + trimmedRequiredStatus + "' not found in printer version '" + versionString + "'");
                                                }
                                            }
                                        }
                                    }

                                    if (handshakeSuccess) {
                                        logger.DEBUG(LogCategory.PRINTER, "FOUND PRINTER name:" + currentConfig.name + " version:" + versionString);
                                        // Ownership of the open link passes to the caller; it is
                                        // not closed here.
                                        return new AvailablePrinter(candidateHandle, currentConfig);
                                    }
                                }
                            } else {
                                logger.DEBUG(LogCategory.PRINTER, "psa66_open_link failed");
                            }

                            // Reached after a failed open, a failed status request or no matching
                            // token. The link is closed before the next entry.
                            if (!handshakeSuccess) {
                                disconnectCandidate();
                            }
                        }
                        Thread.Sleep(500);
                    } catch (Exception e) {
                        disconnectCandidate();
                        logger.ERROR(LogCategory.PRINTER, e.StackTrace);
                        Thread.Sleep(1000);
                    }
                }
            } catch (ThreadInterruptedException) {
                disconnectCandidate();
            }
            return null;
        }

        /// <summary>
        /// Close errors are ignored and the handle becomes -1 either way.
        /// </summary>
        private void disconnectCandidate() {
            try {
                Psa66Wrapper.psa66_close_link(candidateHandle);
            } catch (Exception) { }
            candidateHandle = -1;
        }

        public class AvailablePrinter {
            public AvailablePrinter(int candidateHandle, TicketPrinterConfigItem configItem) {
                this.handle = candidateHandle;
                this.config = configItem;
            }
            public int handle;
            public TicketPrinterConfigItem config;

        }
    }
    public class Psa66PrinterUtils {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(Psa66PrinterUtils));
        /// <summary>
        /// Cuts each line at its first "//" and keeps the rest, untrimmed, only if something other
        /// than whitespace remains. For example, "A;B // note" becomes "A;B " and "  // x" is
        /// dropped.
        /// </summary>
        public static List<string> loadLayout(string layout) {
            List<string> templates = new List<string>();

            foreach (string line in File.ReadAllLines(layout)) {
                string dataLine = line;
                if (dataLine.Contains("//")) {
                    dataLine = dataLine.Substring(0, line.IndexOf("//"));
                }
                if (!string.IsNullOrEmpty(dataLine.Trim())) {
                    templates.Add(dataLine);
                }
            }
            return templates;
        }

        /// <summary>
        /// Stops at the first failing line and returns false without clearing errors. With debug
        /// set, each line is followed by a status read that is only logged.
        /// </summary>
        public static bool applyLayout(int handle, List<string> templates, bool debug = false) {
            Psa66Status status = new Psa66Status();
            logger.DEBUG(LogCategory.PRINTER, "PROGRAMMING LAYOUT");
            int result;
            foreach (string line in templates) {
                // The length is the character count cast to ushort, so a 70000-character line is
                // sent with length 4464.
                result = Psa66Wrapper.psa66line_cmd_print_raw(handle, line, (ushort)line.Length);
                logger.DEBUG(LogCategory.PRINTER, string.Format("LAYOUT: {0} - {1}", result, line));
                if (!isSuccess(result)) {
                    return false;
                }
                if (debug) {
                    DG_PSA66_STATUS deviceStatus = default(DG_PSA66_STATUS);
                    result = Psa66Wrapper.psa66_req_status(handle, ref deviceStatus);
                    if (isSuccess(result)) {
                        status.update(deviceStatus);
                        logger.DEBUG(LogCategory.PRINTER, "LAYOUT: " + status.ToString());
                    }
                }
            }
            result = Psa66Wrapper.psa66line_cmd_clear_errors(handle);
            logger.DEBUG(LogCategory.PRINTER, string.Format("CLEAR: {0}", result));
            return isSuccess(result);
        }

        /// <summary>
        /// Only the low 16 bits decide, so 0x00010000 counts as success and 0x00000001 as failure.
        /// </summary>
        public static bool isSuccess(int result) {
            return (result & 0xFFFF) == 0;
        }
    }
}
