using System.Linq;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.gamerecall;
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
            // INGAME_ENABLED (whose entry stops at the scene's touch bar controller once the HAL is up).
            Assert.Same(terminal.transform, Cab.gameFSM.transform.parent);
            Assert.Equal(GameState.INGAME_ENABLED, GameSide.StateAfterStart);
            // Update: CabinetMain's frame runs the state's update, which reaches the missing screens;
            // GameTerminal's own Update runs clean.
            Assert.Contains(GameSide.StartErrors, e => e.Contains("InGameEnabledBehavior.onStateUpdate"));
            Assert.DoesNotContain(GameSide.StartErrors, e => e.Contains("GameTerminal.Update"));
        }
    }
}
