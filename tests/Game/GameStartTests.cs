using System.Linq;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.gamerecall;
using Program.Tests.Cabinet;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Game
{
    public class GameStartTests
    {
        [Fact]
        public void PlayerLoopRunsCabinetAndTerminalIntoTheFirstGameState()
        {
            var terminal = GameSide.Start();

            // Awake: the singleton and the recall component, then the first scene reference (none here).
            Assert.Same(terminal, GameTerminal.Instance);
            Assert.NotNull(terminal.GetComponent<GameRecallProcedure>());
            Assert.Contains(GameSide.StartErrors, e => e.Contains("GameTerminal.Awake"));
            // Start: the game FSM under the terminal; without cabinet integration its first state is
            // INGAME_ENABLED, whose entry goes on to BASE_GAME_IDLE where the cabinet's touch bar
            // controller stands (and stops at it where it doesn't, once the HAL is up).
            Assert.Same(terminal.transform, Cab.gameFSM.transform.parent);
            Assert.Contains(GameSide.StateAfterStart, new GameState?[] { GameState.INGAME_ENABLED, GameState.BASE_GAME_IDLE });
            // Update: CabinetMain's frame runs the state's update, which reaches the missing screens;
            // GameTerminal's own Update runs clean.
            Assert.Contains(GameSide.StartErrors, e => e.Contains("InGameEnabledBehavior.onStateUpdate"));
            Assert.DoesNotContain(GameSide.StartErrors, e => e.Contains("GameTerminal.Update"));
        }

        [Fact]
        public void TheGameStartsTheCabinetWhichEnrollsActivatesAndPreparesToEnable()
        {
            GameSide.Start();
            CabinetFsmTests.Configure();
            CabinetFsmTests.Serve("/enroll", "{\"security_key\":\"key\",\"id_site\":4}");
            CabinetFsmTests.Serve("/activate", "{\"security_key\":\"key2\",\"session_token\":\"tok\",\"id_site\":4}");
            Cab.model.enrolled.Value = Cab.model.completeActivationSucceeded = false;
            // The game's start state on a game FSM of its own: without a scene its exit stops at the
            // startup screen, which would keep the terminal's FSM in it.
            var terminalFsm = Cab.gameFSM;
            Cab.gameFSM = GameFSM.AddToScene();
            Cab.gameFSM.addState(new GameInitBehavior());
            try
            {
                // GameTerminal.Start's signal with cabinet integration: the diagnostic starts the HAL,
                // whose success reaches GAMEINIT, whose connect request moves the cabinet to activation.
                Cab.gameEvents.dispatch(GameEventType.GAME_ENABLED_READY_TO_INIT, null);
                Assert.True(CabinetFsmTests.Reaches(CabinetState.ACTIVATION));
                // Not enrolled: activation sends the cabinet to enrollment.
                Assert.True(CabinetFsmTests.Reaches(CabinetState.ENROLLMENT));

                // The enrollment screen's data; then activate, site config, session and voucher tokens.
                Cab.gameEvents.dispatch(GameEventType.ENROLLMENT_DATA_RECEIVED, new EnrollmentData { serial_number = "SN1", alias = "A" });
                Assert.True(CabinetFixture.RunUntil(() => Cab.model.completeActivationSucceeded));
                Assert.True(Cab.model.enrolled.Value);
                Assert.Equal("SN1", Cab.model.serial_number.Value);
                Assert.Equal(12, Cab.model.nextJackpotVoucherToken.Value);

                // Activation's last step moves the cabinet on by itself.
                Assert.True(CabinetFsmTests.Reaches(CabinetState.CABINET_ENABLED));
                Assert.Contains(CabinetFixture.Requests, r => r.StartsWith("GET /pt/get_term_disable/tok"));
            }
            finally
            {
                CabinetFsmTests.Reset();
                Cab.gameFSM = terminalFsm;
            }
        }
    }
}
