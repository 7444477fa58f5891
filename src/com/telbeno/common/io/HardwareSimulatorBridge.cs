/*
 * Links the program's simulated devices to an external simulator over UDP on the loopback
 * interface. A single lazily created instance sends text messages to port 6969 and listens on port
 * 6970 on a background thread. Each device registers a callback with connect, and incoming
 * messages are routed to that callback by their first field. Messages are ASCII strings of fields
 * joined by '|'. dispose closes both sockets, which unblocks the receiver thread and ends its
 * loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Profiling;
using com.telbeno.common.log;

namespace com.telbeno.common.io
{
    public class HardwareSimulatorBridge
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(HardwareSimulatorBridge));

        /// <summary>
        /// Checked by the receiver loop and its error handler; only dispose sets it.
        /// </summary>
        private static bool disposing = false;

        private Thread receiver;
        private UdpClient receiveClient;
        private UdpClient sendClient;
        private IPEndPoint sendEP;
        /// <summary>
        /// Receive overwrites this with the sender's address on each packet. The initial Any
        /// address only fills the ref parameter.
        /// </summary>
        private static IPEndPoint receiveEP;
        private static HardwareSimulatorBridge _instance;


        public static HardwareSimulatorBridge instance
        {
            get
            {
                if (_instance == null)
                {
                   _instance = new HardwareSimulatorBridge();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Random per instance, and sent as the first field of every outgoing message.
        /// </summary>
        private String session = Guid.NewGuid().ToString();

        /// <summary>
        /// A reused one-element buffer for the "OK" greeting sent by connect.
        /// </summary>
        private String[] commands = new String[1];

        private Dictionary<String, Action<String[]>> receiverMap = new Dictionary<string, Action<string[]>>();

        private HardwareSimulatorBridge() {
            receiveEP = new IPEndPoint(IPAddress.Any, 6970);
            // Binds to loopback only, so only packets sent from this machine arrive.
            receiveClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6970));

            sendEP = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 6969);
            sendClient = new UdpClient();
            // Connecting fixes the destination, which lets sendCommand call Send without an
            // endpoint.
            sendClient.Connect(sendEP);

            receiver = new Thread(Receiver);
            receiver.IsBackground = true;
            receiver.Start();
        }

        /// <summary>
        /// Registers or replaces the device's callback, then greets the simulator. For device
        /// "lights" the wire text is "&lt;session&gt;|lights|OK".
        /// </summary>
        public void connect(String device, Action<String[]> callback) {
            receiverMap[device] = callback;
            commands[0] = "OK";
            sendCommand(device, commands);
        }

        public void sendCommand(String device, params String[] commands) {
            // For example, device "ticketprinter" with commands "reset" and "status:READY code:0"
            // becomes "<session>|ticketprinter|reset|status:READY code:0". Fields are not escaped,
            // so a '|' inside a command arrives as two fields. Non-ASCII characters are sent as
            // '?'.
            String text = session + "|" + device + "|" + String.Join("|", commands);
            Byte[] data = Encoding.ASCII.GetBytes(text);
            sendClient.Send(data, data.Length);
        }

        private void Receiver()
        {
            CustomSampler.Create("Hardware Simulator Bridge", false);
            while (!disposing)
            {
                try
                {
                    Byte[] data = receiveClient.Receive(ref receiveEP);
                    if (data != null && data.Length != 0) {
                        // The incoming layout has no session field: field 0 names the device and
                        // the rest are its commands. "ticketprinter|status|READY" calls the ticket
                        // printer callback with ["status", "READY"] on this receiver thread.
                        String[] message = Encoding.ASCII.GetString(data).Split('|');
                        String[] commands = new string[(message.Length - 1)];
                        Array.Copy(message, 1, commands, 0, message.Length - 1);
                        // An unregistered device name throws KeyNotFoundException, which lands in
                        // the catch below, as does any exception thrown by a callback.
                        receiverMap[message[0]].Invoke(commands);
                    }
                }
                catch (Exception e)
                {
                    // After dispose closes the socket, Receive throws; that is expected and not
                    // logged. The short sleep keeps a repeating failure from spinning the thread.
                    if (!disposing)
                    {
                        logger.EXCEPTION(LogCategory.SimulatorBridge, e);
                    }
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// After removal, messages for this device fail the lookup in Receiver and are only logged.
        /// </summary>
        internal void close(String devicename) {
            receiverMap.Remove(devicename);
        }

        /// <summary>
        /// Sets disposing before closing the sockets, so the receiver treats the resulting
        /// exception as shutdown rather than an error.
        /// </summary>
        public static void dispose()
        {
            disposing = true;
            if (_instance != null) {
                try {
                    if (_instance.receiveClient != null)
                    {
                        _instance.receiveClient.Close();
                        _instance.receiveClient = null;
                    }
                    if (_instance.sendClient != null)
                    {
                        _instance.sendClient.Close();
                        _instance.sendClient = null;
                    }
                }
                catch(Exception e)
                {
                    throw e;
                }
            }
            _instance = null;
        }

        ~HardwareSimulatorBridge()
        {
        }
    }
}
