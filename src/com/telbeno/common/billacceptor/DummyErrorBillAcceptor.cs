/*
 * Stands in for a bill acceptor stuck in a generic error state: it reports ERROR_GENERIC at
 * initialize and on every status call, while escrow, return, hold and lifecycle calls do nothing.
 */
using System;
using com.telbeno.common.hal;
using com.telbeno.common.io;

namespace com.telbeno.common.billacceptor
{
	public class DummyErrorBillAcceptor : IBillAcceptor {

		private Boolean billAcceptorEnabled;

		public Type configClass => typeof(System.Object);

		public bool isEnabled => billAcceptorEnabled;

		public string capturePort => "";

		public bool isBarcodeSupported => true;

		public object selectedConfigItem { get; private set;}

		public void initialize(IOEventManager eventManager, object cfg)
		{
			selectedConfigItem = cfg;
			// Dispatched once, right away, so listeners learn of the error without polling; a null
			// eventManager throws here.
			eventManager.dispatch(IOEventType.BILL_STATUS_CHANGED, BillAcceptorStatus.ERROR_GENERIC);
		}

		public BillAcceptorStatus status()
		{
			return BillAcceptorStatus.ERROR_GENERIC;
		}

		public void enable(bool value)
		{
			// Only this flag changes state; enabling does not lift the error.
			billAcceptorEnabled = value;
		}

		public void acceptEscrow() {}

		public void returnBill() { }

		public void wait() { }

		public void reset() { }

		public void detach(bool waitForDispose=false) { }

		public string getVersion()
		{
			return "VERSION";
		}

		public string getBootVersion()
		{
			return "BOOT VERSION";
		}

		public void holdBill() { }

		public void setDebugStatusCallback(Action<string> action) { }
		
		public bool isAttached => true;
		
		public void attach() { }
	}
}
