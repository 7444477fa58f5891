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
            Cab.gameFSM.DispatchEventInStates(GameEventType.GAME_REQUEST_LOBBY);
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
            InStateAlone(new IdleEvents(), () =>
            {
                // No game definitions: the game's wager is the default one. A local play is logged at once.
                Cab.model.gamesDefinitions = new GameDefinition[0];
                Cab.status.inGame = false;
                var play = Cab.model.currentPlay = new PlayTicketData { game = "game", gameId = "g1", wager = 50, guid = Guid.NewGuid(), local = true };

                // The cabinet forwards the play to the game's idle state, which must not send it back.
                terminal.ConsumeTicket(false);
                for (int i = 0; i < 10; i++) UnityEngine.PlayerLoopDriver.Step();

                Assert.Single(Cab.ramManager.listPlayLogs(), l => l.gameplayId == play.guid);
            });
        }

        [Fact]
        public void APlayTheServerRefusesEndsTheIdleStatesPendingPlay()
        {
            var terminal = GameSide.Start();
            InStateAlone(new IdleEvents(), () =>
            {
                CabinetFixture.Replies["/consume_ticket"] = "{\"status\":\"error\",\"message\":\"Refused.\",\"answer\":[]}";
                Cab.model.gamesDefinitions = new GameDefinition[0];
                Cab.status.inGame = false;
                Cab.status.playStarted = Cab.model.playLocked = true;
                Cab.model.credit_meter = 100;
                Cab.model.currentPlay = new PlayTicketData { game = "game", gameId = "g1", wager = 50, guid = Guid.NewGuid() };

                terminal.ConsumeTicket(true);
                Assert.True(CabinetFixture.RunUntil(() => !Cab.status.playStarted));
                Assert.False(Cab.model.playLocked);
                Assert.Contains(CabinetFixture.Requests, r => r.Contains("/consume_ticket"));

                // A game instance the server no longer holds open sends the player to the lobby.
                CabinetFixture.Replies["/consumeticket"] = "{\"status\":\"error\",\"message\":\"Game Instance is not open.\",\"answer\":[]}";
                Cab.gameModel.lobbyRequested = false;
                Cab.status.playStarted = true;
                Cab.model.currentPlay = new PlayTicketData { game = "game", gameId = "g1", wager = 50, guid = Guid.NewGuid() };
                terminal.ConsumeTicket(true);
                Assert.True(CabinetFixture.RunUntil(() => !Cab.status.playStarted));
                Assert.True(Cab.gameModel.lobbyRequested);
                CabinetFixture.Replies.TryRemove("/consumeticket", out _);
            });
        }

        [Fact]
        public void AServerPlayOfAWagerWithoutItsOwnFormTakesTheGivenForm()
        {
            var terminal = GameSide.Start();
            // The game's controller, with the server data a scene gives it before it wakes.
            var controllerObject = new UnityEngine.GameObject("GameController");
            controllerObject.SetActive(false);
            var serverData = new SlotsGame.SharedResources.GameServerData();
            typeof(SlotsGame.SharedResources.GameServerData).GetField("expectationDefinitions", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(serverData, new SlotsGame.SharedResources.ExpectationDefinition[0]);
            controllerObject.AddComponent<GameController>().fallbackServerData = serverData;
            controllerObject.SetActive(true);
            var play = Cab.model.currentPlay;
            int credit = Cab.model.credit_meter;
            try
            {
                terminal.formDict[25] = "F1";
                Cab.model.credit_meter = 100;

                Assert.True(terminal.RequestTicket(50, true, null, "F2"));
                Assert.Equal(("F2", 50, false), (Cab.model.currentPlay.gameId, Cab.model.currentPlay.wager, Cab.model.currentPlay.local));
            }
            finally
            {
                terminal.formDict.Remove(25);
                Cab.model.credit_meter = credit;
                Cab.model.currentPlay = play;
                UnityEngine.Object.DestroyImmediate(controllerObject);
            }
        }

        /// <summary>Runs the body beside the enabled cabinet with the given state alone on a game FSM of its own.</summary>
        static void InStateAlone(BaseGameBehavior state, Action body)
        {
            CabinetFsmTests.Enable();
            var terminalFsm = Cab.gameFSM;
            Cab.gameFSM = GameFSM.AddToScene();
            Cab.gameFSM.addState(state);
            Cab.gameFSM.transition(state.getState());
            try
            {
                body();
            }
            finally
            {
                state.onStateExit();
                Cab.gameFSM = terminalFsm;
                CabinetFsmTests.Reset();
            }
        }

        /// <summary>The lobby with its events only: its entry registers them, then stops at the missing screens.</summary>
        class LobbyEvents : GameLobbyBehavior
        {
            public override void onStateEnter() { try { base.onStateEnter(); } catch (NullReferenceException) { } }
            public override void onStateUpdate(float deltaTime) { }
            public override void onStateExit() { try { base.onStateExit(); } catch (NullReferenceException) { } }
        }

        [Fact]
        public void TheServersLobbyAnswerReachesTheLobbyThroughTheCabinetsCallback()
        {
            var terminal = GameSide.Start();
            InStateAlone(new LobbyEvents(), () =>
            {
                CabinetFsmTests.Serve("/lobby_information/", "{\"lobby_ordering\":[{\"title\":\"Game A\"}]}");
                Cab.network.lobbyInformation();
                Assert.True(CabinetFixture.RunUntil(() => terminal.lobbyInfo?.lobby_ordering?[0].title == "Game A"));
            });
        }
    }
}
