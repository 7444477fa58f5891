/*
 * Drives a bill acceptor from one background thread. Callers only set request flags through
 * acceptEscrow, holdBill, reset, returnBill and enable. The loop in OnHandle acts on those flags
 * in a fixed order, polls the device, and sleeps 250 ms after each pass. Subclasses do the
 * hardware work in the abstract internal methods, tryConnection and hardwareDisconnect, and report
 * back through currentStatus, currentBillValue and currentBarcode. A lost link switches to a
 * recovery mode in which the loop does nothing but reconnect. Events go out through the
 * IOEventManager given to initialize, so initialize must run before attach.
 */
using System;
using System.Threading;
using System.IO;
using com.telbeno.common.io;
using com.telbeno.common.utils;
using com.telbeno.common.log;
using com.telbeno.common.billacceptor;
using UnityEngine.Profiling;

namespace com.telbeno.hardware
{
    /// <summary>
    /// Base for concrete acceptors. The flag fields are written by caller threads and read and
    /// cleared by the polling thread started in attach.
    /// </summary>
    public abstract class CommonBillacceptor : IBillAcceptor
    {
        /// <summary>
        /// Configuration handed to initialize as a plain object and cast to this type. configClass
        /// returns this type so the caller can build the right object.
        /// </summary>
        public class BillAcceptorConfig
        {
            public BillAcceptorConfigItem[] acceptors;
            public bool debug;
        }

        public class BillAcceptorConfigItem
        {
            public string name;
            public string port;
            public int address;
            public string init;
            public int[] bills;
            /// <summary>
            /// Defaults to an empty string, so a config item without this key never leaves the
            /// field null.
            /// </summary>
            public string statuscheck = "";
        }
        
        protected BillAcceptorConfig _config;
        protected IOEventManager _eventManager;
        
        private int handle;
        private Thread thread;
        /// <summary>
        /// The loop runs while this is true. detach clears it, and the thread then leaves after
        /// finishing its current pass.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Set only in OnHandle's finally block. detach(true) spins until it becomes true.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Starts false, but attach sets it to true so that the first pass connects. While it is
        /// set, status() reports ERROR_GENERIC and isAttached is false.
        /// </summary>
        private bool isRecoveryMode = false;
        
        protected BillAcceptorConfigItem _connectedConfig;
        
        protected static ILog logger = LoggerFactory.getLogger(typeof(CommonBillacceptor));

        /// <summary>
        /// Each request flag is cleared by the loop before its action runs, so a request runs at
        /// most once per set. Several sets before the next pass collapse into one.
        /// </summary>
        private bool resetRequested = false;
        private bool returnBillRequested = false;
        private bool acceptBillInEscrowRequested = false;
        protected bool acceptBarcodeInEscrowRequested = false;
        private bool holdBillRequested = false;
        /// <summary>
        /// long.MinValue means no barcode is held. acceptEscrow uses this to choose between the
        /// barcode path and the bill path.
        /// </summary>
        protected long currentBarcode = long.MinValue;

        /// <summary>
        /// Desired enabled state. checkIfShouldBeEnabled compares it with the hardware on every
        /// pass outside recovery.
        /// </summary>
        private bool shouldBeEnabled = false;

        protected int currentBillValue;
        /// <summary>
        /// Starts as DISABLED. status() hides this value while recovery mode is on.
        /// </summary>
        protected BillAcceptorStatus currentStatus = BillAcceptorStatus.DISABLED;
        
        protected Action<string> _debugStatusCallback;

        // Rejection time support is not reliable in all bill acceptors models, using a time aid
        protected bool inRejectingState = false;
        protected DateTime rejectingStartTime;


        protected abstract void hardwareDisconnect();

        /// <summary>
        /// Returning true ends recovery mode. Returning false keeps the loop retrying on the next
        /// pass.
        /// </summary>
        protected abstract bool tryConnection();

        /// <summary>
        /// Returning false puts the loop into recovery mode.
        /// </summary>
        protected abstract bool internalReset();

        protected abstract bool internalReturnBill();

        /// <summary>
        /// Returning true dispatches BILLACCEPTOR_BILL_ACCEPTED, and false dispatches
        /// BILLACCEPTOR_BILL_REJECTED. internalAcceptBarcodeEscrow maps to the same two events.
        /// </summary>
        protected abstract bool internalAcceptEscrow();
        
        protected abstract bool internalAcceptBarcodeEscrow();

        /// <summary>
        /// The loop ignores this result and dispatches no event for it.
        /// </summary>
        protected abstract bool internalHoldBill();

        protected abstract bool internalIsEnabled();

        protected abstract void internalSetEnabled(bool enabled);

        /// <summary>
        /// Returning false counts toward pollFailedAttempts.
        /// </summary>
        protected abstract bool internalDoPoll();

        private const int POLL_DELAY = 250;

        /// <summary>
        /// Counts consecutive failed polls and is reset by any successful poll. Entering recovery
        /// does not clear it. After a reconnect, one more failed poll re-enters recovery until a
        /// poll succeeds.
        /// </summary>
        private int pollFailedAttempts = 0;
        
        public abstract string getBootVersion();
        public abstract string getVersion();
        
        /// <summary>
        /// Reports the requested state, not what internalIsEnabled reads from the device.
        /// </summary>
        public bool isEnabled
        {
            get => shouldBeEnabled;
        }

        public Type configClass {
            get => typeof(BillAcceptorConfig);
        }

        public string capturePort {
            // Empty when no config item is connected.
            get => _connectedConfig != null ? _connectedConfig.port : "";
        }
        
        public object selectedConfigItem {
            get => _connectedConfig;
        }

        /// <summary>
        /// A config of any other type throws InvalidCastException here.
        /// </summary>
        public virtual void initialize(IOEventManager eventManager, object config)
        {
            _config = (BillAcceptorConfig) config;
            _eventManager = eventManager;
        }
        
        /// <summary>
        /// Disconnects first so that tryConnection always starts from a closed link.
        /// </summary>
        private bool retryLink()
        {
            hardwareDisconnect();
            
            return tryConnection();
        }

        protected bool barcodeSupported = false;
        
        /// <summary>
        /// Dispatches the specific error status, then raises recovery mode. From then on, status()
        /// returns ERROR_GENERIC while currentStatus keeps the specific value.
        /// </summary>
        protected void goToRecoveryMode(BillAcceptorStatus errorStatus)
        {
            currentStatus = errorStatus;
            _eventManager.dispatch(IOEventType.BILLACCEPTOR_STATUS, currentStatus);

            isRecoveryMode = true;
        }

        protected BillAcceptorStatus pollStatus;

        private void OnHandle()
        {
            CustomSampler.Create("Common Bill Acceptor");
            
            disposed = false;
            try
            {
                while (running)
                {
                    try
                    {
                        // In recovery, each pass only calls retryLink. continue jumps to the next
                        // pass, and pending request flags stay set until recovery ends.
                        if (isRecoveryMode)
                        {
                            if (retryLink())
                            {
                                logger.DEBUG(LogCategory.HARDWARE, "Recovery mode finished.");
                                isRecoveryMode = false;
                            }
                            continue;
                        }
                        
                        // Requests are served in a fixed order: reset, return, hold, accept bill,
                        // accept barcode. A failed reset sets recovery mode, but the rest of this
                        // pass still runs.
                        if (resetRequested)
                        {
                            resetRequested = false;
                            if (!internalReset())
                            {
                                logger.DEBUG(LogCategory.HARDWARE, "Failed to reset, will retry connection.");
                                isRecoveryMode = true;
                            }
                        }
                        
                        if (returnBillRequested)
                        {
                            returnBillRequested = false;
                            if (internalReturnBill())
                            {
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILL_RETURNED);
                            }
                        }

                        if (holdBillRequested)
                        {
                            holdBillRequested = false;
                            internalHoldBill();
                        }

                        if (acceptBillInEscrowRequested)
                        {
                            acceptBillInEscrowRequested = false;
                            if (internalAcceptEscrow())
                            {
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILL_ACCEPTED);
                            }
                            else
                            {
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILL_REJECTED);
                            }
                        }

                        if (acceptBarcodeInEscrowRequested)
                        {
                            acceptBarcodeInEscrowRequested = false;
                            if (internalAcceptBarcodeEscrow())
                            {
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILL_ACCEPTED);
                            }
                            else
                            {
                                _eventManager.dispatch(IOEventType.BILLACCEPTOR_BILL_REJECTED);
                            }
                        }
                        
                        // Brings the hardware enable state in line with enable() before polling.
                        checkIfShouldBeEnabled();
                        
                        bool pollSuccess = internalDoPoll();

                        if (pollSuccess)
                        {
                            pollFailedAttempts = 0;
                        }
                        else
                        {
                            pollFailedAttempts++;
                            // Example: failed polls one, two and three are tolerated, and the
                            // fourth consecutive failure (count 4 > 3) calls goToRecoveryMode.
                            if (pollFailedAttempts > 3)
                            {
                                logger.ERROR(LogCategory.HARDWARE, $"Connection to bill acceptor failed, will enter recovery mode: Status {pollSuccess.ToString()}");
                                goToRecoveryMode(BillAcceptorStatus.ERROR_GENERIC);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception neither counts as a failed poll nor enters recovery. The
                        // loop waits 1000 ms here plus POLL_DELAY, about 1.25 s, before the next
                        // pass.
                        logger.EXCEPTION(LogCategory.HARDWARE, e);
                        Thread.Sleep(1000);
                    }
                    
                    Thread.Sleep(POLL_DELAY);
                }

                // detach also calls hardwareDisconnect from its own thread, so it can run twice
                // during shutdown.
                hardwareDisconnect();
            }
            finally
            {
                 // Set in finally so that it is set even if hardwareDisconnect throws.
                 disposed = true;
            }
            
            UnityEngine.Profiling.Profiler.EndThreadProfiling();
        }

        /// <summary>
        /// Writes to the device only when its state differs from the requested one, so an unchanged
        /// state costs one read and produces no log line.
        /// </summary>
        protected void checkIfShouldBeEnabled()
        {
            // See if we should enable or disable
            if (internalIsEnabled() != shouldBeEnabled)
            {
                internalSetEnabled(shouldBeEnabled);
                logger.DEBUG(LogCategory.HARDWARE, "Setting BillAcceptor state to " + (shouldBeEnabled ? "ENABLED" : "DISABLED")); 
            }
        }

        /// <summary>
        /// A pending barcode takes precedence, and currentBarcode decides which request flag is
        /// raised.
        /// </summary>
        public void acceptEscrow()
        {
            if (currentBarcode != long.MinValue)
            {
                acceptBarcodeInEscrowRequested = true;
            }
            else
            {
                acceptBillInEscrowRequested = true;
            }
        }

        public void attach()
        {
            running = true;
            // Starting in recovery mode makes the thread's first pass connect through retryLink.
            isRecoveryMode = true;
            thread = new Thread(OnHandle);
            // As a background thread, it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }

        public virtual void detach(bool waitForDispose = false)
        {
            logger.DEBUG(LogCategory.HARDWARE, "Disposing...");
            running = false;

            // Runs on the caller's thread while the loop may still be mid-pass.
            hardwareDisconnect();
            
            if (waitForDispose)
            {
                // Polls every 10 ms until OnHandle's finally block has run.
                while (!disposed)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Only records the wish. The hardware follows on the next non-recovery pass.
        /// </summary>
        public void enable(bool enabled)
        {
            shouldBeEnabled = enabled;
        }

        public void holdBill()
        {
            holdBillRequested = true;
        }

        public void reset()
        {
            resetRequested = true;
        }

        public void returnBill()
        {
            returnBillRequested = true;
        }

        public bool isBarcodeSupported => barcodeSupported;

        public BillAcceptorStatus status()
        {
            if (isRecoveryMode)
            {
                return BillAcceptorStatus.ERROR_GENERIC;
            }
            
            return currentStatus;
        }

        public void setDebugStatusCallback(Action<string> action)
        {
            _debugStatusCallback = action;
        }

        public bool isAttached
        {
            get => !isRecoveryMode;
        }
    }
}
