using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using Program.Tests.Cabinet;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Game
{
    public class GameFsmTests : System.IDisposable
    {
        public void Dispose() => GameSide.Idle();

        [Fact]
        public void GameStatesFollowTheirEvents()
        {
            GameSide.Start();
            // The invalid state ignores internal events.
            Cab.gameFSM.DispatchEventInStates(GameEventType.TRANSITION_TO_BONUS);
            UnityEngine.PlayerLoopDriver.Step();
            Assert.Equal(GameState.INVALID, Cab.gameFSM.getCurrentState().getState());

            // The cabinet's disable ends the cashout: outside the lobby, back to play (and on to its idle).
            Cab.gameFSM.transition(GameState.CASHOUT);
            Cab.gameEvents.dispatch(GameEventType.GAME_CABINET_DISABLED, null);
            Assert.True(CabinetFixture.RunUntil(() => Cab.gameFSM.getCurrentState().getState() == GameState.PLAY || Cab.gameFSM.getCurrentState().getState() == GameState.BASE_GAME_IDLE));

            // In the bonus, a lobby request outside drop mode only marks it.
            Cab.gameFSM.transition(GameState.BONUS_PLAYING);
            Cab.gameModel.lobbyRequested = false;
            Cab.gameFSM.DispatchEventInStates(GameEventType.INSUFFICIENTCREDIT_CLICKED);
            Cab.gameFSM.ProcessEvents();
            Assert.True(Cab.gameModel.lobbyRequested);
            Assert.Equal(GameState.BONUS_PLAYING, Cab.gameFSM.getCurrentState().getState());

            // The controller's bonus end returns the bonus to base playing.
            Cab.gameFSM.DispatchEventInStates(GameEventType.BONUS_END);
            Assert.True(CabinetFixture.RunUntil(() => Cab.gameFSM.getCurrentState().getState() == GameState.BASE_GAME_PLAYING));
        }
    }
}
