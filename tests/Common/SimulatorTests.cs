/*
 * Runs the simulator devices against a fake hardware simulator over loopback UDP. FakeSimulator is
 * a single static instance bound to port 6969; a background thread collects each datagram with the
 * part up to the first '|' removed, and send replies to port 6970. Every test clears that shared
 * queue, builds its own IOEventManager with a callback that records events, and then either
 * attaches a device and trades messages through the socket or feeds a device's onReceiveCommand
 * directly without attaching. waitEvents pumps ProcessEvents until the expected number of events
 * has arrived.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.telbeno.common.button;
using com.telbeno.common.events;
using com.telbeno.common.io;
using com.telbeno.common.model;
using com.telbeno.common.ticketprinter;
using Xunit;

namespace Program.Tests.Common
{
    /// <summary>
    /// The hardware simulator's side of the bridge on loopback: it receives on 6969 what the
    /// bridge sends and replies to the bridge on 6970. One for the run, as the cabinet's devices
    /// (the HAL file names the simulators) talk to it too.
    /// </summary>
    sealed class FakeSimulator
    {
        /// <summary>
        /// Created once and shared across tests, since port 6969 can be bound only once in the
        /// process.
        /// </summary>
        public static readonly FakeSimulator Shared = new FakeSimulator();

        readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6969));
        public readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

        FakeSimulator()
        {
            // Receive times out every 100 ms with a SocketException, which the loop catches and
            // receives again.
            socket.Client.ReceiveTimeout = 100;
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // A fresh endpoint for each receive, taking datagrams from any sender.
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        try
                        {
                            var text = Encoding.ASCII.GetString(socket.Receive(ref from));
                            // Drops the session: "device|command|args".
                            received.Enqueue(text.Substring(text.IndexOf('|') + 1));
                        }
                        catch (SocketException) { }
                    }
                }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public void send(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            // Sent from the bound socket to 6970.
            socket.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 6970));
        }

        /// <summary>
        /// Waits up to 3000 ms for an exact match and removes nothing, so a matched message stays
        /// in the queue until clear.
        /// </summary>
        public bool got(string message) => TestSupport.WaitFor(() => received.Contains(message), 3000);

        public void clear()
        {
            while (received.TryDequeue(out _)) { }
        }
    }

    public class SimulatorTests
    {
        readonly FakeSimulator simulator;
        readonly IOEventManager manager = new IOEventManager();
        readonly List<IOEvent> events = new List<IOEvent>();

        public SimulatorTests()
        {
            // xUnit builds the class for each test, so each test gets a fresh manager and event
            // list and a queue emptied of earlier tests' messages.
            Assert.NotNull(TestSupport.LogFolder);
            simulator = FakeSimulator.Shared;
            simulator.clear();
            manager.registerCallback(e => events.Add(e));
        }

        /// <summary>Initializes the device with this test's event manager, and attaches it when asked.</summary>
        static T device<T>(T device, IOEventManager manager, object config = null, bool attach = true) where T : com.telbeno.common.hal.HALInterface
        {
            // Without attach the device gets no messages from the socket, and tests feed it
            // through onReceiveCommand instead.
            device.initialize(manager, config);
            if (attach) device.attach();
            return device;
        }

        List<IOEvent> waitEvents(int count)
        {
            // ProcessEvents runs inside the wait, as events from the receive thread stay queued
            // until it runs; the list is returned even on timeout, so a shortfall shows in the
            // asserts that follow.
            TestSupport.WaitFor(() => { manager.ProcessEvents(); return events.Count >= count; }, 3000);
            return events;
        }

        [Fact]
        public void InsertedBillGivesEscrowAndStackedEventsWithItsValue()
        {
            var bill = device(new BillAcceptorSimulator(), manager);
            // An attached acceptor announces itself with OK.
            Assert.True(simulator.got("billacceptor|OK"));

            simulator.send("billacceptor|escrow|500");
            Assert.Equal(IOEventType.BILL_ESCROW_EVENT, waitEvents(1)[0].EventType);
            Assert.Equal(500, (int)events[0].Data);
            bill.acceptEscrow();
            Assert.True(simulator.got("billacceptor|accept_escrow"));
            simulator.send("billacceptor|stacked|500");
            Assert.Equal(IOEventType.BILL_STACKED_EVENT, waitEvents(2)[1].EventType);
            Assert.Equal(500, (int)events[1].Data);
            bill.detach();
        }

        [Fact]
        public void BillStatusRaisesAnEventOnlyWhenItChanges()
        {
            var bill = device(new BillAcceptorSimulator(), manager, attach: false);
            // A repeated ENABLED status raises no second event, so the events hold ENABLED and
            // then ERROR_JAM.
            bill.onReceiveCommand(new[] { "status", "ENABLED" });
            bill.onReceiveCommand(new[] { "status", "ENABLED" });
            bill.onReceiveCommand(new[] { "status", "ERROR_JAM" });
            manager.ProcessEvents();
            Assert.Equal(new object[] { BillAcceptorStatus.ENABLED, BillAcceptorStatus.ERROR_JAM },
                events.Select(e => e.Data).ToArray());
            // After the jam the acceptor no longer counts as enabled.
            Assert.False(bill.isEnabled);
        }

        [Fact]
        public void OpenedDoorGivesTheDoorEventsAndReadsOpen()
        {
            var door = new DoorSimulator();
            door.initialize(manager, new DoorSimulator.DoorConfig
            {
                doors = new[] { new DoorSimulator.DoorConfig.DoorInfo { type = "main" }, new DoorSimulator.DoorConfig.DoorInfo { type = "cashbox" } }
            });
            door.attach();
            // Attach sends the configured door types in their order.
            Assert.True(simulator.got("door|set_config|main|cashbox"));

            simulator.send("door|door_open|main");
            waitEvents(2);
            // One door_open message raises two events, DOOR_OPENED_EVENT and then DOOR_OPENED_NOW,
            // both for the main door.
            Assert.Equal(new[] { IOEventType.DOOR_OPENED_EVENT, IOEventType.DOOR_OPENED_NOW }, events.Select(e => e.EventType).ToArray());
            Assert.Equal(DoorType.MAIN, (DoorType)events[0].Data);
            Assert.True(door.isOpen(DoorType.MAIN));
            Assert.False(door.isOpen(DoorType.CASHBOX));
            Assert.True(door.changedSinceLastCall());
            // Reading changedSinceLastCall resets it, so a second read right after gives false.
            Assert.False(door.changedSinceLastCall());
            door.detach();
        }

        [Fact]
        public void ButtonMessagesTogglePressAndReleaseAndLampsReachTheSimulator()
        {
            var buttons = new ButtonSimulator();
            buttons.initialize(manager, new ButtonConfig
            {
                buttons = new[] { new ButtonInfo { name = "Start", action = "PLAY" } }, lamps = new LampInfo[0]
            });
            // Initialize alone, with no attach, sends enabled_buttons; any arguments are accepted.
            Assert.True(TestSupport.WaitFor(() => simulator.received.Any(m => m.StartsWith("buttons|enabled_buttons|")), 3000));

            simulator.send("buttons|btnChanged|Start");
            Assert.Equal(IOEventType.BUTTON_DOWN, waitEvents(1)[0].EventType);
            Assert.True(buttons.isPressed(ButtonAction.PLAY));
            // The same btnChanged message toggles the button: first down, then up.
            simulator.send("buttons|btnChanged|Start");
            Assert.Equal(IOEventType.BUTTON_UP, waitEvents(2)[1].EventType);
            Assert.False(buttons.isPressed(ButtonAction.PLAY));

            // One lamp call reaches the simulator on both the buttons and the lights device.
            buttons.buttonLamp(ButtonAction.PLAY, true, LampMode.STATIC);
            Assert.True(simulator.got("buttons|start_light|True"));
            Assert.True(simulator.got("lights|start_light|True"));
            buttons.detach();
        }

        [Fact]
        public void PrintedTicketGivesTicketPrintedAndSilenceTimesOut()
        {
            var printer = device(new TicketPrinterSimulator(), manager);
            // The message must start with the ticket's type, barcode and amount as the device
            // formats them.
            printer.print(new TicketPrinterOptions { printTimeout = 2000 }, new TicketInfo { barcode = 123, amountInCents = 500 });
            Assert.True(TestSupport.WaitFor(() => simulator.received.Any(m => m.StartsWith("ticketprinter|print_ticket|TYPE:NORMAL - BARCODE:123,AMOUNT:500,")), 3000));
            simulator.send("ticketprinter|ticket_printed");
            Assert.Equal(IOEventType.TICKET_PRINTED, waitEvents(1)[0].EventType);

            // No reply within the 100 ms timeout makes this print fail with a generic error of
            // code -1.
            printer.print(new TicketPrinterOptions { printTimeout = 100 }, new TicketInfo());
            Assert.Equal(IOEventType.TICKET_PRINT_FAILED, waitEvents(2)[1].EventType);
            var failure = (TicketPrinterStatus)events[1].Data;
            Assert.Equal(TicketPrinterStatusType.ERROR_GENERIC, failure.type);
            Assert.Equal(-1, failure.code);
            printer.detach();
        }

        [Fact]
        public void PrinterStatusGenericErrorCarriesItsCodeAndBlocksPrinting()
        {
            var printer = device(new TicketPrinterSimulator(), manager, attach: false);
            printer.onReceiveCommand(new[] { "status", "ERROR_GENERIC" });
            // A status message sets ERROR_GENERIC with code 81, unlike the -1 of a timed-out
            // print.
            Assert.Equal(81, printer.status().code);
            Assert.False(printer.status().CanPrint);
            printer.onReceiveCommand(new[] { "status", "ERROR_PAPER_LOW" });
            // Low paper still allows printing.
            Assert.True(printer.status().CanPrint);
        }

        [Fact]
        public void LightFramesGoOutOnlyWhileTheSimulatorAsksForThem()
        {
            var lights = device(new LightSimulator(), manager);
            // Attach announces the lights as enabled.
            Assert.True(simulator.got("lights|light_enabled|true"));
            var frame = new[] { new byte[] { 255, 0, 16 } };
            System.Threading.Thread.Sleep(40);
            // This frame is written before the simulator asks for refreshes; the count below
            // expects it not to be sent.
            lights.writeFrame(ref frame);

            simulator.send("lights|light_refresh_enabled");
            // Frames are written repeatedly until one arrives, as its bytes joined by commas.
            Assert.True(TestSupport.WaitFor(() =>
            {
                lights.writeFrame(ref frame);
                return simulator.received.Contains("lights|light_data|255,0,16");
            }, 3000));
            // Across the write made before the request and every write in the wait, only one frame
            // reached the simulator.
            Assert.Equal(1, simulator.received.Count(m => m.StartsWith("lights|light_data")));
            lights.detach();

            var pattern = new PatternLightSimulator();
            pattern.attach();
            // The pattern simulator, attached without initialize, sends nothing on a pattern call.
            pattern.pattern(default, default, default, default);
            Assert.DoesNotContain(simulator.received, m => m.StartsWith("patternlights"));
        }

        [Fact]
        public void DisablingTheLightsTurnsLitButtonLampsOff()
        {
            var lights = device(new LightSimulator(), manager);
            // Button index 0 goes out as button1_light.
            lights.buttonLight(0, true);
            Assert.True(simulator.got("lights|button1_light|True"));
            // Disabling turns the lit lamp off on both the lights and the buttons device and
            // announces the lights as disabled; the checks don't depend on message order.
            lights.setEnabled(false);
            Assert.True(simulator.got("lights|button1_light|False"));
            Assert.True(simulator.got("buttons|button1_light|False"));
            Assert.True(simulator.got("lights|light_enabled|False"));
            lights.detach();
        }

        [Fact]
        public void MockClockRunsOnFromTheTimeItWasSet()
        {
            var clock = device(new com.telbeno.common.clock.MockClock(), manager, attach: false);
            // Yesterday at 10:00:00.400.
            var set = DateTime.Now.Date.AddDays(-1).AddHours(10).AddMilliseconds(400);
            clock.setCurrentDateTime(set);
            Assert.InRange((clock.getCurrentDatetime() - set).TotalSeconds, 0, 2);
            // 400 ms past the second: set again, and announced, at the next whole second.
            Assert.Equal(IOEventType.TIME_UPDATED, waitEvents(1)[0].EventType);
            // Worked example: 10:00:00.400 plus 600 ms is 10:00:01.000, the next whole second,
            // carried as the event's data.
            Assert.Equal(set.AddMilliseconds(600), (DateTime)events[0].Data);
            Assert.InRange((clock.getCurrentDatetime() - set).TotalSeconds, 0, 4);
        }

        [Fact]
        public void EventSimulatorRaisesBatteryAndResetEvents()
        {
            var simulated = new EventSimulator();
            // Two input and three output ports go out as setup_inputs|2|3.
            simulated.initialize(manager, new EventSimulator.EventConfig { inputDigitalPorts = 2, outputDigitalPorts = 3 });
            simulated.attach();
            Assert.True(simulator.got("events|setup_inputs|2|3"));

            simulator.send("events|battery_status|2|true");
            // battery_status|2|true becomes battery number 2 with status CORRECT.
            var battery = (BatteryStatusChangeEvent)waitEvents(1)[0].Data;
            Assert.Equal(IOEventType.BATTERY_STATUS_CHANGED, events[0].EventType);
            Assert.Equal(2, battery.batteryNumber);
            Assert.Equal(BatteryStatus.CORRECT, battery.status);

            simulator.send("events|reset");
            // Three events in all: the battery event, then the reset's RESET_POWERDOWN and
            // RESET_POWERUP in that order.
            waitEvents(3);
            Assert.Equal(new[] { HardwareEvent.HardwareEventType.RESET_POWERDOWN, HardwareEvent.HardwareEventType.RESET_POWERUP },
                events.Skip(1).Select(e => ((HardwareEvent)e.Data).eventType).ToArray());
            simulated.detach();
        }

        [Fact]
        public void BridgeKeepsRoutingAfterAReplyForAnUnknownDevice()
        {
            var bill = device(new BillAcceptorSimulator(), manager);
            // A message for a device that doesn't exist goes first; the bill's rejection after it
            // must still arrive, and Single shows the unknown one raised no event.
            simulator.send("nodevice|escrow|100");
            simulator.send("billacceptor|rejected");
            Assert.Equal(IOEventType.BILL_REJECTED_EVENT, waitEvents(1)[0].EventType);
            Assert.Single(events);
            bill.detach();
        }
    }
}
