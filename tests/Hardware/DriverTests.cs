/*
 * Exercises hardware drivers without real devices attached. Some tests check what a driver builds
 * or parses: an NV validator command, PSA66 status bits and layout files, and Vixen light
 * sequences. Others check how the ID003 acceptor and PSA66 finder behave when nothing answers on
 * the port. Small subclasses supply fixed device behaviour so that the base bill acceptor and door
 * logic can run. Events travel through an IOEventManager: a test registers callbacks, lets the
 * driver act, then calls ProcessEvents to deliver the queued events before asserting. The
 * Advantech and Quixant handlers are private static methods, reached by reflection and fed
 * hand-built records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using com.telbeno.common.io;
using com.telbeno.common.model;
using com.telbeno.hardware;
using com.telbeno.hardware.billacceptor;
using com.telbeno.hardware.door;
using com.telbeno.hardware.events;
using com.telbeno.hardware.light;
using com.telbeno.hardware.ticketprinter;
using Xunit;

namespace Program.Tests.Hardware
{
    public class DriverTests
    {
        [Fact]
        public void NvValidatorBuildsTheBarcodeConfigurationCommand()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var validator = new NVValidator();
            // No validator answers, so the command is built and the send fails.
            Assert.False(validator.SetBarcodeReaderConfiguration());
            // Only the first four bytes of CommandData are compared, together with the length set
            // for them.
            Assert.Equal(new byte[] { 0x24, 3, 1, 18 }, System.Linq.Enumerable.Take(validator.CommandStructure.CommandData, 4));
            Assert.Equal(4, validator.CommandStructure.CommandDataLength);
            // With no device contacted, channel 1 yields -1.
            Assert.Equal(-1, validator.GetChannelValue(1));
        }

        [Fact]
        public void Id003AcceptorWithNoDeviceStaysInRecovery()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var acceptor = new ID003BillAcceptor();
            // The init string gives the driver's port and baud settings after the "x:" prefix.
            acceptor.initialize(new IOEventManager(), new com.telbeno.hardware.CommonBillacceptor.BillAcceptorConfig
            {
                acceptors = new[] { new com.telbeno.hardware.CommonBillacceptor.BillAcceptorConfigItem { name = "id003", init = "x:port=COM1,baud=9600" } }
            });
            acceptor.attach();
            // Gives attach 300 ms to try the port before the state is checked.
            System.Threading.Thread.Sleep(300);
            Assert.False(acceptor.isAttached);
            Assert.Equal(BillAcceptorStatus.ERROR_GENERIC, acceptor.status());
            // No port answered, so none was captured and the value stays empty.
            Assert.Equal("", acceptor.capturePort);
            acceptor.detach(true);
        }

        [Fact]
        public void Psa66StatusBytesGiveTheFaults()
        {
            var status = new Psa66Printer.Psa66Status();
            // chStatus4 is 0x02 | 0x01 = 0x03; together with chStatus1 0x04 these give both paper
            // flags and a message listing PAPER OUT before PAPER JAM, joined by a comma with no
            // space.
            status.update(new Psa66Structs.DG_PSA66_STATUS { chStatus1 = 0x04, chStatus4 = 0x02 | 0x01 });
            Assert.True(status.paperOut);
            Assert.True(status.paperLow);
            Assert.Equal("PAPER OUT,PAPER JAM", status.getErrorMessage());
        }

        [Fact]
        public void Psa66LayoutDropsCommentsAndBlankLines()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "layout.txt");
            // The first line keeps its fields but loses the trailing "// region"; the blank line
            // and the indented comment-only line are dropped entirely.
            File.WriteAllText(file, "^P|0|1|R|// region\n\n  // only a comment\n^D|1|\n");
            Assert.Equal(new[] { "^P|0|1|R|", "^D|1|" }, Psa66PrinterUtils.loadLayout(file));
        }

        [Fact]
        public void Psa66FinderFindsNoPrinterWhenNonePresent()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var config = new Psa66Printer.TicketPrinterConfig
            {
                printers = new[] { new Psa66Printer.TicketPrinterConfigItem { name = "psa66", init = "x:port=COM1" } }
            };
            Assert.Null(new Psa66PrinterFinder(new object(), config).findAvailablePrinter());
        }

        [Fact]
        public void LightLoaderReadsAVixenSequence()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "seq.csv");
            // Two steps of two channels, one LED and two LEDs.
            File.WriteAllText(file, "255,0,0,0,255,0,0,0,255\n1,2,3,4,5,6,7,8,9\n");
            // Channel counts {1, 2} split each 9-value row into three RGB triples: values 0–2 are
            // channel 0's only LED, and values 3–5 and 6–8 are channel 1's two LEDs. Each LED's
            // byte arrays hold one entry per row, so channel 1 LED 1 blue is value 8 of each row:
            // 255, then 9.
            var sequence = LightLoader.loadVixenCSV(file, new[] { 1, 2 });
            Assert.Equal(new byte[] { 255, 1 }, sequence.channels[0].lights[0].r);
            Assert.Equal(new byte[] { 255, 9 }, sequence.channels[1].lights[1].b);
            Assert.Equal(new byte[] { 255, 5 }, sequence.channels[1].lights[0].g);
        }

        /// <summary>A driver whose device does whatever it is asked.</summary>
        sealed class WorkingBillAcceptor : CommonBillacceptor
        {
            /// <summary>
            /// Every internal operation reports success and the device reads as disabled, so the
            /// base class logic runs without real hardware.
            /// </summary>
            protected override void hardwareDisconnect() { }
            protected override bool tryConnection() => true;
            protected override bool internalReset() => true;
            protected override bool internalReturnBill() => true;
            protected override bool internalAcceptEscrow() => true;
            protected override bool internalAcceptBarcodeEscrow() => true;
            protected override bool internalHoldBill() => true;
            protected override bool internalIsEnabled() => false;
            protected override void internalSetEnabled(bool enabled) { }
            protected override bool internalDoPoll() => true;
            public override string getBootVersion() => "";
            public override string getVersion() => "";
        }

        [Fact]
        public void ReturnedBillIsReported()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var events = new List<IOEventType>();
            manager.registerCallback(e => events.Add(e.EventType));
            var acceptor = new WorkingBillAcceptor();
            // No configured acceptors; this subclass needs no port settings.
            acceptor.initialize(manager, new CommonBillacceptor.BillAcceptorConfig { acceptors = new CommonBillacceptor.BillAcceptorConfigItem[0] });
            acceptor.attach();
            try
            {
                acceptor.returnBill();
                // Events are only delivered by ProcessEvents, so it is pumped inside the wait,
                // which allows up to 3000 ms.
                Assert.True(TestSupport.WaitFor(() => { manager.ProcessEvents(); return events.Contains(IOEventType.BILLACCEPTOR_BILL_RETURNED); }, 3000));
            }
            finally
            {
                // Detaching in finally stops the acceptor even when the wait fails.
                acceptor.detach(true);
            }
        }

        /// <summary>Doors read from a port byte that stays as set.</summary>
        sealed class FixedDoorInput : BaseDoorInput
        {
            public byte port;
            /// <summary>
            /// port keeps its default 0 unless a test sets it, so every intrusion bit reads clear.
            /// </summary>
            public override byte readIntrusionPorts() => port;
        }

        [Fact]
        public void InvertedDoorWhoseBitIsClearReadsOpenOnceAttached()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var events = new List<IOEventType>();
            manager.registerCallback(e => events.Add(e.EventType));
            var doors = new FixedDoorInput();
            // Intrusion bit 0 is clear and invert is set, so the main door reads open.
            doors.initialize(manager, new BaseDoorInput.DoorConfig
            {
                doors = new[] { new BaseDoorInput.DoorConfig.DoorInfo { type = "main", intrusion = 0, invert = true } }
            });
            doors.attach();
            try
            {
                // The door state is already open right after attach, before any events are
                // processed; the open event is queued and reaches the callback only through
                // ProcessEvents.
                Assert.True(doors.isOpen(DoorType.MAIN));
                manager.ProcessEvents();
                Assert.Contains(IOEventType.EVENT_DOOR_OPEN, events);
            }
            finally
            {
                doors.detach();
            }
        }

        /// <summary>The battery statuses the manager's listeners get, in order.</summary>
        static List<BatteryStatusChangeEvent> BatteryEvents(IOEventManager manager)
        {
            // The list starts empty and fills only when ProcessEvents delivers battery events,
            // each cast from the event's Data.
            var reported = new List<BatteryStatusChangeEvent>();
            manager.registerCallback(e => { if (e.EventType == IOEventType.EVENT_BATTERY_STATUS_CHANGE) reported.Add((BatteryStatusChangeEvent)e.Data); });
            return reported;
        }

        [Fact]
        public void AdvantechBatteryLowIsReportedLowAndItsReturnToNormalCorrect()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var reported = BatteryEvents(manager);
            new AdvantechEvent().initialize(manager, null);
            // The board's callback takes the IDLP record; codes 22 to 27 are low and back to
            // normal for batteries one to three.
            var handle = typeof(AdvantechEvent).GetMethod("handleIDLPEvent", BindingFlags.NonPublic | BindingFlags.Static);
            // Six codes, 22 through 27; the assertions below expect one battery event for each
            // code, in code order.
            for (byte code = 22; code <= 27; code++)
                handle.Invoke(null, new object[] { new IDLPEvent { eventcode = code, year = 24, month = 3, day = 5 } });
            manager.ProcessEvents();

            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, reported.Select(r => r.batteryNumber));
            Assert.Equal(new[] { BatteryStatus.LOW, BatteryStatus.CORRECT, BatteryStatus.LOW, BatteryStatus.CORRECT, BatteryStatus.LOW, BatteryStatus.CORRECT },
                reported.Select(r => r.status).ToArray());
        }

        [Fact]
        public void AdvantechOperatorMenuDoorAccessIsReportedAsItsIntrusionNotATimeChange()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var reported = new List<IOEvent>();
            manager.registerCallback(reported.Add);
            // No configuration is passed; only the manager is needed for handleIDLPEvent to queue
            // its events.
            new AdvantechEvent().initialize(manager, null);
            var handle = typeof(AdvantechEvent).GetMethod("handleIDLPEvent", BindingFlags.NonPublic | BindingFlags.Static);
            // Code 18: the operator menu door (index 5) was accessed.
            handle.Invoke(null, new object[] { new IDLPEvent { eventcode = 18, year = 24, month = 3, day = 5 } });
            manager.ProcessEvents();

            // Assert.Single proves code 18 produces only the intrusion event and no time-change
            // event.
            var intrusion = Assert.Single(reported);
            Assert.Equal(IOEventType.EVENT_INTRUSION_OPEN, intrusion.EventType);
            Assert.Equal(5, intrusion.Data);
        }

        [Fact]
        public void QuixantBatteryAlarmIsReportedLowAndItsWarningCorrect()
        {
            Assert.NotNull(TestSupport.LogFolder);
            var manager = new IOEventManager();
            var reported = BatteryEvents(manager);
            // initialize sets the manager, then stops at the absent board.
            Assert.Throws<IOException>(() => new QuixantEvent().initialize(manager, new QuixantEvent.QuixantEventConfig()));
            var handle = typeof(QuixantEvent).GetMethod("HandleInterrupts", BindingFlags.NonPublic | BindingFlags.Static);
            // Battery 1's alarm (it dropped to its last level), then its warning (back from it).
            foreach (var code in new[] { QuixantEvent.QuixantEventCode.BATTERY_0_ALARM, QuixantEvent.QuixantEventCode.BATTERY_0_WARNING })
                handle.Invoke(null, new object[] { new Quixant.LibQxt.intHandler { interrupt = (int)code } });
            manager.ProcessEvents();

            Assert.Equal(new[] { BatteryStatus.LOW, BatteryStatus.CORRECT }, reported.Select(r => r.status).ToArray());
        }
    }
}
