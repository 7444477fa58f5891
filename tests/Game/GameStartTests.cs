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
            // INGAME_ENABLED, whose entry goes on to BASE_GAME_IDLE where the cabinet's touch bar
            // controller stands (and stops at it where it doesn't, once the HAL is up).
            Assert.Same(terminal.transform, Cab.gameFSM.transform.parent);
            Assert.Contains(GameSide.StateAfterStart, new GameState?[] { GameState.INGAME_ENABLED, GameState.BASE_GAME_IDLE });
            // Update: CabinetMain's frame runs the state's update, which reaches the missing screens;
            // GameTerminal's own Update runs clean.
            Assert.Contains(GameSide.StartErrors, e => e.Contains("InGameEnabledBehavior.onStateUpdate"));
            Assert.DoesNotContain(GameSide.StartErrors, e => e.Contains("GameTerminal.Update"));
        }
    }
}
