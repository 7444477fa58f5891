/*
 * Simulated bill acceptor that talks to HardwareSimulatorBridge as device "billacceptor". attach
 * registers onReceiveCommand, which maps each incoming message, whose name is in element 0 and
 * argument in element 1, to an IOEventManager event. The outgoing actions send text commands; when
 * a send throws, handleIO dispatches a failure event that carries the exception. The acceptor
 * status is kept locally and is updated only from incoming "status" messages. initialize must run
 * before attach, because the handlers use the stored event manager.
 */
using System;
using com.telbeno.common.billacceptor;
using com.telbeno.common.log;

namespace com.telbeno.common.io
{
    public class BillAcceptorSimulator : IBillAcceptor
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(BillAcceptorSimulator));

        private IOEventManager _eventManager;
        private BillAcceptorStatus currentStatus;
        private Action<string> _debugStatusCallback;
        /// <summary>
        /// The same name is used to connect, send and close, so the bridge routes traffic for this
        /// device by it.
        /// </summary>
        private string devicename = "billacceptor";
        
        public Type configClass => typeof(Object);

        public string capturePort => "";

        public bool isEnabled => currentStatus == BillAcceptorStatus.ENABLED;

        public bool isBarcodeSupported => true;

        public object selectedConfigItem { get; private set; }

        public void initialize(IOEventManager eventManager, object cfg)
        {
            _eventManager = eventManager;
        }
        
        /// <summary>
        /// For example, ["escrow","20"] dispatches BILL_ESCROW_EVENT with 20. Bill amounts parse as
        /// Int32 and voucher values as Int64, text that is not a number throws, and unknown names
        /// are ignored.
        /// </summary>
        public void onReceiveCommand(string[] command)
        {
            switch(command[0])
            {
                case "escrow":
                    _eventManager.dispatch(IOEventType.BILL_ESCROW_EVENT, Convert.ToInt32(command[1]));
                    break;
                case "stacked":
                    _eventManager.dispatch(IOEventType.BILL_STACKED_EVENT, Convert.ToInt32(command[1]));
                    break;
                case "voucher_escrow":
                    _eventManager.dispatch(IOEventType.VOUCHER_ESCROW_EVENT, Convert.ToInt64(command[1]));
                    break;
                case "voucher_stacked":
                    _eventManager.dispatch(IOEventType.VOUCHER_STACKED_EVENT, Convert.ToInt64(command[1]));
                    break;
                case "accept_escrow_error":
                    _eventManager.dispatch(IOEventType.BILL_ACCEPT_ESCROW_FAILED, Convert.ToInt32(command[1]));
                    break;
                case "accepting":
                    _eventManager.dispatch(IOEventType.BILL_ACCEPTING_EVENT);
                    break;
                case "rejecting":
                    _eventManager.dispatch(IOEventType.BILL_REJECTING_EVENT);
                    break;
                case "returned":
                    _eventManager.dispatch(IOEventType.BILL_RETURNED_EVENT, Convert.ToInt32(command[1]));
                    break;
                case "rejected":
                    _eventManager.dispatch(IOEventType.BILL_REJECTED_EVENT);
                    break;
                case "status":
                    // Enum.Parse is case-sensitive and throws on unknown names. The debug callback
                    // and the event fire only when the status differs from the last one, and the
                    // first comparison is against the enum's default value.
                    var status = (BillAcceptorStatus) Enum.Parse(typeof(BillAcceptorStatus), command[1]);
                    if (status != currentStatus)
                    {
                        // The callback receives the whole message rejoined, for example
                        // "status:ENABLED".
                        _debugStatusCallback?.Invoke(string.Join(":", command));
                        _eventManager.dispatch(IOEventType.BILL_STATUS_CHANGED, status);
                    }
                    currentStatus = status;
                    break;
            }
        }
        
        public BillAcceptorStatus status()
        {
            return currentStatus;
        }

        public void acceptEscrow() {
            handleIO(() => HardwareSimulatorBridge.instance.sendCommand(devicename, "accept_escrow"), IOEventType.BILL_ACCEPT_ESCROW_FAILED);
        }

        public void returnBill() {
            handleIO(() => HardwareSimulatorBridge.instance.sendCommand(devicename, "return"), IOEventType.BILL_RETURN_FAILED);
        }

        public void reset() {
            handleIO(() => HardwareSimulatorBridge.instance.sendCommand(devicename, "reset"), IOEventType.TICKET_PRINT_FAILED);
        }

        public void detach(bool waitForDispose = false) {
            HardwareSimulatorBridge.instance.close(devicename);
        }

        /// <summary>
        /// Any exception from the send is caught and dispatched under the given failure type; the
        /// typed overload logs it serialized as an Exception.
        /// </summary>
        private void handleIO(Action action, IOEventType fail) {
            try {
                action.Invoke();
            } catch (Exception e) {
                _eventManager.dispatch<Exception>(fail, e);
            }
        }

        public void enable(bool value) {
            // Not wrapped in handleIO, so exceptions reach the caller. isEnabled does not change
            // here; it changes only when the simulator answers with a status message.
            HardwareSimulatorBridge.instance.sendCommand(devicename, value ? "enable" : "disable");
        }

        public string getVersion() {
            return "Simulator version";
        }

        public string getBootVersion() {
            return "Boot version";
        }

        public void holdBill() {
            handleIO(() => HardwareSimulatorBridge.instance.sendCommand(devicename, "hold"), IOEventType.BILL_RETURN_FAILED);
        }

        /// <summary>
        /// No-op; nothing here blocks.
        /// </summary>
        public void wait() {
        }
        
        public void setDebugStatusCallback(Action<string> action)
        {
            _debugStatusCallback = action;
        }

        public bool isAttached => true;
        public void attach()
        {
            // Incoming messages start flowing to onReceiveCommand only after this call.
            HardwareSimulatorBridge.instance.connect(devicename, onReceiveCommand);
        }
    }
}
