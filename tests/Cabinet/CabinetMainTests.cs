using System.Linq;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.hardware.storage;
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
        public void DiagnosticReportsAHalThatCannotStartAsAnError()
        {
            CabinetFixture.Start();
            string profile = Cab.model.profile.Value;
            Cab.model.profile.Value = "missing";
            try
            {
                Cab.FSM.Go(CabinetState.DIAGNOSTIC);
                Assert.True(CabinetFixture.RunUntil(() => CabinetFixture.GameEvents.Contains(GameEventType.GAME_START_HAL_ERROR)));
                Assert.Equal(CabinetState.DIAGNOSTIC, Cab.FSM.currentStateName);
            }
            finally
            {
                Cab.model.profile.Value = profile;
            }
        }
    }
}
