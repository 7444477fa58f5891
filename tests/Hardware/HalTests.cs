/*
 * Checks how SimpleCabinetHAL builds its devices from a HAL JSON file: initialize returns the
 * names of the devices it could not build, leaves those devices null and still builds the rest.
 * The first test loads the file the build ships, after starting the cabinet fixture and pointing
 * the working directory at a fresh folder, then disposes the HAL and restores the directory. The
 * other two tests write small files of their own: one mixes a real clock class with an unknown
 * bill acceptor class, and one builds a single named device through the static HAL factory.
 */
using System;
using System.IO;
using com.telbeno.common.io;
using com.telbeno.hardware;
using Xunit;

namespace Program.Tests.Hardware
{
    public class HalTests
    {
        [Fact]
        public void ShippedHalFileBuildsEveryDevice()
        {
            // Its events device is the cabinet's, which reads the cabinet's battery; its simulator
            // devices talk to the tests' hardware simulator.
            Cabinet.CabinetFixture.Start();
            // The file the build puts under the data folder, where the cabinet looks for it.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "StreamingAssets", "profiles", "hal_devel.json");
            // The working directory is saved and then pointed at a new folder for the HAL's run;
            // the finally block puts it back even when an assertion fails.
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestSupport.NewFolder();
            var hal = new SimpleCabinetHAL();
            try
            {
                // initialize returns the names of the devices that failed, so joining them and
                // comparing with the empty string asserts that none failed, and a failing run
                // prints which ones did.
                Assert.Equal("", string.Join(",", hal.initialize(new IOEventManager(), file)));
                Assert.NotNull(hal.billacceptor);
                Assert.NotNull(hal.ticketprinter);
                Assert.NotNull(hal.battery);
                Assert.NotNull(hal.clock);
                Assert.NotNull(hal.storage);
                Assert.NotNull(hal.doors);
                Assert.NotNull(hal.ports);
                Assert.NotNull(hal.buttons);
                Assert.NotNull(hal.lights);
                Assert.NotNull(hal.patternlights);
                Assert.NotNull(hal.events);
                Assert.NotNull(hal.touchbar);
            }
            finally
            {
                // The HAL is disposed before the directory is restored, so it shuts down under the
                // same working directory it started in.
                hal.dispose();
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void UnknownDeviceIsReportedAsFailed()
        {
            Assert.NotNull(TestSupport.LogFolder);
            string file = Path.Combine(TestSupport.NewFolder(), "hal.json");
            // Two entries, each with a class name and parameters: a clock whose class exists and a
            // bill acceptor whose class name resolves to no type.
            File.WriteAllText(file, "{ \"clock\": { \"class\": \"com.telbeno.common.clock.MockClock\", \"parameters\": {} }," +
                                    "  \"billacceptor\": { \"class\": \"no.such.BillAcceptor\", \"parameters\": {} } }");
            var hal = new SimpleCabinetHAL();
            // Only the device that could not be built is reported; the clock from the same file is
            // still built, so one failure does not stop the others.
            Assert.Equal(new[] { "billacceptor" }, hal.initialize(new IOEventManager(), file));
            Assert.Null(hal.billacceptor);
            Assert.NotNull(hal.clock);
        }

        [Fact]
        public void OneDeviceOfTheHalFileIsBuiltOnItsOwn()
        {
            // As the compliance checks read the storage before the HAL starts.
            Assert.NotNull(TestSupport.LogFolder);
            string file = Path.Combine(TestSupport.NewFolder(), "hal.json");
            File.WriteAllText(file, "{ \"clock\": { \"class\": \"com.telbeno.common.clock.MockClock\", \"parameters\": {} } }");
            // The static factory builds the device under the one key given, with the class named
            // in the file, without initializing a whole HAL.
            Assert.IsType<com.telbeno.common.clock.MockClock>(com.telbeno.common.hal.HAL.instantiateHalInterfaceFor("clock", file, new IOEventManager()));
        }
    }
}
