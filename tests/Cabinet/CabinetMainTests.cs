/*
 * Checks the cabinet's start-up. Starting the fixture builds the cabinet and runs its diagnostic
 * state, after which the tests look at the FSM's components, the HAL it brought up and the game
 * events it sent. The checksum test writes a checksum file over the install folder and runs the
 * compliance check against it, unchanged and then with one file altered. Dispose settles the
 * fixture after each test, and tests that change the model or a shipped file restore it in a
 * finally block.
 */
using System.IO;
using System.Linq;
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.utils;
using com.telbeno.hardware.storage;
using UnityEngine;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    public class CabinetMainTests : System.IDisposable
    {
        public void Dispose() => CabinetFixture.Settle();

        [Fact]
        public void CabinetMainBuildsTheFsmAndTheNetworkAndRunsFrames()
        {
            CabinetFixture.Start();
            // Three player-loop steps so the cabinet runs some frames before the checks.
            for (int i = 0; i < 3; i++) UnityEngine.PlayerLoopDriver.Step();

            Assert.NotNull(Cab.network);
            Assert.NotNull(Cab.networkPoll);
            // Every cabinet state has its behaviour on the FSM's object.
            Assert.Equal(14, Cab.FSM.GetComponents<UnityEngine.MonoBehaviour>().Length - 1);
        }

        [Fact]
        public void DiagnosticStartsTheHalFromTheShippedFileAndReportsSuccess()
        {
            CabinetFixture.Start();

            Assert.Contains(GameEventType.GAME_START_HAL_SUCCEEDED, CabinetFixture.GameEvents);
            Assert.True(Cab.HAL.isHardwareInitialized);
            Assert.IsType<ByteSecureStorage>(Cab.HAL.storage);
            Assert.NotNull(Cab.HAL.billacceptor);
        }

        [Fact]
        public void DiagnosticChecksumPassesOnTheInstallTheBuildWroteAndFailsOnceAFileChanges()
        {
            CabinetFixture.Start();
            // The player's build step over the install folder, the data folder's parent.
            HashUtils.createChecksumFile(Path.GetDirectoryName(Application.dataPath), null);
            string hal = Path.Combine(Application.streamingAssetsPath, "profiles", "hal_devel.json");
            string shipped = File.ReadAllText(hal);
            // Off, the hacks build's audio check setting no longer skips the check.
            Cab.model.audioCheck.Value = false;
            try
            {
                // The first run sees the files exactly as the checksum file recorded them.
                Assert.True(ChecksumPasses());
                // A single appended space changes the profile's content, so its checksum no longer
                // matches.
                File.AppendAllText(hal, " ");
                Assert.False(ChecksumPasses());
            }
            finally
            {
                // Restored in finally so the shipped profile is back even when an assert fails, as
                // later tests start the HAL from it.
                File.WriteAllText(hal, shipped);
                Cab.model.audioCheck.Value = true;
            }
        }

        static bool ChecksumPasses()
        {
            // Stays null until one of the two callbacks runs; WaitFor fails the test if neither
            // does, so Value is only read once a result exists.
            bool? passed = null;
            ComplianceChecks.performeChecksumCheck(result => passed = true, result => passed = false);
            Assert.True(TestSupport.WaitFor(() => passed != null));
            return passed.Value;
        }

        [Fact]
        public void DiagnosticReportsAHalThatCannotStartAsAnError()
        {
            CabinetFixture.Start();
            string profile = Cab.model.profile.Value;
            // A profile name with no file behind it, so the HAL cannot start.
            Cab.model.profile.Value = "missing";
            try
            {
                Cab.FSM.Go(CabinetState.DIAGNOSTIC);
                Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.GameEvents.Contains(GameEventType.GAME_START_HAL_ERROR)));
                // After the error the FSM is still in DIAGNOSTIC rather than moving on.
                Assert.Equal(CabinetState.DIAGNOSTIC, Cab.FSM.currentStateName);
            }
            finally
            {
                Cab.model.profile.Value = profile;
            }
        }
    }
}
