using System;
using System.Linq;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.cabinet.network;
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

        /// <summary>The idle state with its events only: its entry and update stop at the missing scene.</summary>
        class IdleEvents : BaseGameIdleBehavior
        {
            public override void onStateEnter() { }
            public override void onStateUpdate(float deltaTime) { }
            public override void onStateExit() { }
        }

        [Fact]
        public void APlayTheGameRequestsIsRecordedByTheCabinetOnce()
        {
            var terminal = GameSide.Start();
            CabinetFsmTests.Enable();
            var terminalFsm = Cab.gameFSM;
            Cab.gameFSM = GameFSM.AddToScene();
            Cab.gameFSM.addState(new IdleEvents());
            Cab.gameFSM.transition(GameState.BASE_GAME_IDLE);
            try
            {
                // No game definitions: the game's wager is the default one. A local play is logged at once.
                Cab.model.gamesDefinitions = new GameDefinition[0];
                Cab.status.inGame = false;
                var play = Cab.model.currentPlay = new PlayTicketData { game = "game", gameId = "g1", wager = 50, guid = Guid.NewGuid(), local = true };

                // The cabinet forwards the play to the game's idle state, which must not send it back.
                terminal.ConsumeTicket(false);
                for (int i = 0; i < 10; i++) UnityEngine.PlayerLoopDriver.Step();

                Assert.Single(Cab.ramManager.listPlayLogs(), l => l.gameplayId == play.guid);
            }
            finally
            {
                Cab.gameFSM = terminalFsm;
                CabinetFsmTests.Reset();
            }
        }
    }
}
