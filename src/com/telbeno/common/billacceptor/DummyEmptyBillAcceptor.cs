/*
 * Stands in for a bill acceptor that takes no bills. initialize announces it as enabled through
 * the event manager, and status always answers ENABLED. Every bill action (escrow, return, hold,
 * wait) does nothing. enable only changes what isEnabled reports, never what status() returns.
 */
using System;
using com.telbeno.common.io;

namespace com.telbeno.common.billacceptor
{
    public class DummyEmptyBillAcceptor : IBillAcceptor
    {
        bool billAcceptorEnabled = false;
        #region HALInterface
        public Type configClass => typeof(object);

        public bool isEnabled => billAcceptorEnabled;

        public String capturePort => "";
        public object selectedConfigItem { get; private set; }

        public bool isBarcodeSupported => true;

        public void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
            // Dispatched at once, so listeners see an enabled acceptor without any device reply.
            eventManager.dispatch(IOEventType.BILL_STATUS_CHANGED, BillAcceptorStatus.ENABLED);
        }

        public BillAcceptorStatus status()
        {
            return BillAcceptorStatus.ENABLED;
        }

        public void enable(bool value)
        {
            billAcceptorEnabled = value;
        }
        public void acceptEscrow() { }
        public void returnBill() { }
        public void wait() { }
        public void reset() { }
        public void detach(bool waitForDispose = false) { }

        public String getVersion()
        {
            return "VERSION";
        }

        public String getBootVersion()
        {
            return "BOOT VERSION";
        }

        public void holdBill() { }

        public void setDebugStatusCallback(Action<string> action) { }

        public bool isAttached => true;

        public void attach() { }
        #endregion
    }
}
