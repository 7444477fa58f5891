/*
 * Builds a game state machine on this object with idle, playing and bonus states, starts it idle,
 * opens generic user input, and forwards received plays to the states; each frame it drains the
 * state machine's queue and then the game event queue.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.gamefsm;
using com.telbeno.common.log;
using UnityEngine;

public class FakeGameFSM : MonoBehaviour {
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(FakeGameFSM));

    void Awake() {
        Cabinet.gameFSM = GameFSM.AddToScene(transform);
        Cabinet.gameFSM.addState(new BaseGameIdleBehavior());
        Cabinet.gameFSM.addState(new BaseGamePlayingBehavior());
        Cabinet.gameFSM.addState(new BonusPlayingBehavior());
        Cabinet.gameFSM.transition(GameState.GSIdle);
        Cabinet.hardwareControl.contextEnter(ControlContext.GENERIC_USER_INPUT);
        Cabinet.gameEvents.registerCallback(OnGameEvent);
    }

    void OnGameEvent(GameEvent evt) {
        if (evt.EventType == GameEventType.GAME_PLAY_RECEIVED) {
            // Only GAME_PLAY_RECEIVED is forwarded, carrying the current play from the model.
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_PLAY_RECEIVED, Cabinet.model.currentPlay);
        }
    }

    // Update is called once per frame
    public void Update() {
        Cabinet.gameFSM.ProcessEvents();
        Cabinet.gameEvents.ProcessEvents();
    }
}
