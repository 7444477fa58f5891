// Stand-in for the hardware simulator program that GameTerminal.ExecuteHardwareSimulator starts on a
// development machine, the far side of 003's HardwareSimulatorBridge: no device is rebuilt. It takes
// what the cabinet's *Simulator devices send to loopback UDP 6969 ("session|device|command|args") and
// keeps each device's state from it; lines typed on its standard input become device messages
// ("device|command|args") to the bridge on 6970. Type "help" for the commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HardwareSimulator
{
    public static class Program
    {
        const string Help = @"bill <cents>            insert a bill (escrow; stacked once the cabinet accepts it)
voucher <barcode>       insert a voucher
open <door>, close <door>
press <button>, release <button>
battery <number> ok|low
powerfail, reset        power fail, hardware reset (power down, power up)
state                   what the cabinet has set on each device";

        static UdpClient socket;
        static readonly IPEndPoint bridge = new IPEndPoint(IPAddress.Loopback, 6970);
        static readonly object gate = new object();

        // What the cabinet has told, for the run whose session sent it.
        static string session;
        static readonly HashSet<string> connected = new HashSet<string>();
        static bool billEnabled;
        static string billStatus = "DISABLED";
        static string escrowKind; // "bill" or "voucher" while one waits in escrow
        static long escrowValue;
        static readonly Dictionary<string, bool> doors = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> lamps = new Dictionary<string, string>();
        static readonly Dictionary<string, string> batteries = new Dictionary<string, string>();

        public static int Main()
        {
            try
            {
                socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6969));
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("Cannot listen on 127.0.0.1:6969: " + e.Message);
                return 1;
            }
            new Thread(Receive) { IsBackground = true }.Start();
            Console.WriteLine("Hardware simulator: listening on 127.0.0.1:6969, sending to 127.0.0.1:6970. Type help.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (gate) Typed(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            socket.Close();
            return 0;
        }

        static void Receive()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                string text;
                try { text = Encoding.ASCII.GetString(socket.Receive(ref from)); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                var fields = text.Split('|');
                if (fields.Length < 3) { Console.WriteLine("<- ? " + text); continue; }
                lock (gate) Received(fields[0], fields[1], fields[2], fields.Skip(3).ToArray());
            }
        }

        static void Send(string device, params string[] message)
        {
            var text = device + "|" + string.Join("|", message);
            Console.WriteLine("-> " + text);
            var data = Encoding.ASCII.GetBytes(text);
            socket.Send(data, data.Length, bridge);
        }

        /// <summary>The bill acceptor reports its status when it changes, as the drivers do.</summary>
        static void BillStatus(string status)
        {
            if (status == billStatus) return;
            billStatus = status;
            Send("billacceptor", "status", status);
        }

        static void Received(string from, string device, string command, string[] args)
        {
            if (command != "light_data") Console.WriteLine("<- " + device + "|" + command + (args.Length > 0 ? "|" + string.Join("|", args) : ""));
            if (from != session)
            {
                // A new run of the cabinet: what an earlier one set is forgotten.
                session = from;
                connected.Clear(); doors.Clear(); buttons.Clear(); lamps.Clear(); batteries.Clear();
                billEnabled = false; billStatus = "DISABLED"; escrowKind = null;
            }
            switch (device + "|" + command)
            {
                case "billacceptor|OK":
                    connected.Add(device);
                    Send(device, "status", billStatus);
                    return;
                case "billacceptor|enable":
                case "billacceptor|disable":
                    billEnabled = command == "enable";
                    if (escrowKind == null) BillStatus(billEnabled ? "ENABLED" : "DISABLED");
                    return;
                case "billacceptor|hold":
                    Console.WriteLine(escrowKind == null ? "   nothing in escrow to hold" : "   holding the " + escrowKind + " in escrow");
                    return;
                case "billacceptor|accept_escrow":
                    if (escrowKind == null) { Send(device, "accept_escrow_error", "0"); return; }
                    Send(device, escrowKind == "bill" ? "stacked" : "voucher_stacked", escrowValue.ToString());
                    escrowKind = null;
                    BillStatus(billEnabled ? "ENABLED" : "DISABLED");
                    return;
                case "billacceptor|return":
                    if (escrowKind == null) { Console.WriteLine("   nothing in escrow to return"); return; }
                    BillStatus("RETURNING");
                    Send(device, "returned", escrowKind == "bill" ? escrowValue.ToString() : "0");
                    escrowKind = null;
                    BillStatus(billEnabled ? "ENABLED" : "DISABLED");
                    return;
                case "billacceptor|reset":
                    // A reset acceptor comes back disabled, with nothing in escrow.
                    billEnabled = false;
                    escrowKind = null;
                    BillStatus("DISABLED");
                    return;
                case "ticketprinter|OK":
                case "lights|OK":
                case "buttons|OK":
                case "door|OK":
                case "events|OK":
                    connected.Add(device);
                    return;
                case "ticketprinter|reset":
                    Send(device, "status", "READY");
                    return;
                case "ticketprinter|print_ticket":
                    Console.WriteLine("   ticket printed:");
                    foreach (var field in string.Join("|", args).Split(new[] { " - ", "," }, StringSplitOptions.None))
                        Console.WriteLine("     " + field);
                    Send(device, "ticket_printed");
                    return;
                case "ticketprinter|print_receipt":
                    Console.WriteLine("   receipt printed:");
                    foreach (var printed in args) Console.WriteLine("     " + printed);
                    Send(device, "receipt_printed");
                    return;
                case "door|set_config":
                    doors.Clear();
                    foreach (var door in args.Where(a => a.Length > 0)) doors[door] = false;
                    return;
                case "buttons|enabled_buttons":
                    buttons.Clear();
                    foreach (Match name in Regex.Matches(string.Join("|", args), "\"name\":\"([^\"]*)\""))
                        buttons[name.Groups[1].Value] = false;
                    return;
                case "lights|light_enabled":
                case "lights|light_data":
                    return;
                case "events|setup_inputs":
                    return;
                case "events|set_battery_status":
                    // Set by index from 0; a battery's status message numbers it from 1.
                    batteries[(int.Parse(args[0]) + 1).ToString()] = args[1];
                    return;
            }
            if ((device == "lights" || device == "buttons") && command.EndsWith("_light") && args.Length > 0)
            {
                lamps[command] = args[0];
                return;
            }
            Console.WriteLine("   (not a message of this device)");
        }

        static void Typed(string[] words)
        {
            if (words.Length == 0) return;
            string arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "bill":
                case "voucher":
                    if (!connected.Contains("billacceptor")) break;
                    if (!long.TryParse(arg, out long value)) { Console.WriteLine("   " + words[0] + " <number>"); return; }
                    if (escrowKind != null) { Console.WriteLine("   a " + escrowKind + " is already in escrow"); return; }
                    if (!billEnabled)
                    {
                        // A disabled acceptor takes nothing in: it rejects what is inserted.
                        Console.WriteLine("   " + words[0] + " refused: the acceptor is disabled");
                        BillStatus("REJECTING");
                        Send("billacceptor", "rejecting");
                        Send("billacceptor", "rejected");
                        BillStatus("DISABLED");
                        return;
                    }
                    escrowKind = words[0];
                    escrowValue = value;
                    Send("billacceptor", "accepting");
                    BillStatus("ESCROW");
                    Send("billacceptor", words[0] == "bill" ? "escrow" : "voucher_escrow", arg);
                    return;
                case "open":
                case "close":
                    if (!connected.Contains("door")) break;
                    if (arg == null || !doors.ContainsKey(arg)) { Console.WriteLine("   doors: " + string.Join(", ", doors.Keys)); return; }
                    if (doors[arg] == (words[0] == "open")) { Console.WriteLine("   already " + (doors[arg] ? "open" : "closed")); return; }
                    doors[arg] = words[0] == "open";
                    Send("door", doors[arg] ? "door_open" : "door_closed", arg.ToLower());
                    return;
                case "press":
                case "release":
                    if (!connected.Contains("buttons")) break;
                    string button = buttons.Keys.FirstOrDefault(b => string.Equals(b, arg, StringComparison.OrdinalIgnoreCase));
                    if (button == null) { Console.WriteLine("   buttons: " + string.Join(", ", buttons.Keys)); return; }
                    if (buttons[button] == (words[0] == "press")) { Console.WriteLine("   already " + (buttons[button] ? "pressed" : "released")); return; }
                    // The device sends the same message for both: each one toggles the button.
                    buttons[button] = words[0] == "press";
                    Send("buttons", "btnChanged", button);
                    return;
                case "battery":
                    if (!connected.Contains("events")) break;
                    string state = words.Length > 2 ? words[2].ToLower() : null;
                    if (arg == null || !batteries.ContainsKey(arg) || (state != "ok" && state != "low")) { Console.WriteLine("   battery <number> ok|low; batteries: " + string.Join(", ", batteries.Keys)); return; }
                    batteries[arg] = state.ToUpper();
                    Send("events", "battery_status", arg, (state == "ok").ToString().ToLower());
                    return;
                case "powerfail":
                case "reset":
                    if (!connected.Contains("events")) break;
                    Send("events", words[0]);
                    return;
                case "state":
                    Console.WriteLine("   connected: " + string.Join(", ", connected));
                    Console.WriteLine("   bill acceptor: " + billStatus + (escrowKind == null ? "" : ", " + escrowKind + " " + escrowValue + " in escrow"));
                    Console.WriteLine("   doors: " + string.Join(", ", doors.Select(d => d.Key + (d.Value ? " open" : " closed"))));
                    Console.WriteLine("   buttons: " + string.Join(", ", buttons.Select(b => b.Key + (b.Value ? " pressed" : ""))));
                    Console.WriteLine("   lamps: " + string.Join(", ", lamps.Select(l => l.Key + " " + l.Value)));
                    Console.WriteLine("   batteries: " + string.Join(", ", batteries.Select(b => b.Key + " " + b.Value)));
                    return;
                default:
                    Console.WriteLine(Help);
                    return;
            }
            Console.WriteLine("   the cabinet has not connected that device");
        }
    }
}
