/*
 * Game-level state machine that collects events in a ConcurrentQueue and delivers them to the
 * current state only when ProcessEvents is called. After those events, the current state gets one
 * update with the frame's delta time. AddToScene attaches a transition callback that stores each
 * new state's name on HydraLogger.playerCurrentState.
 */
using System.Collections.Concurrent;
using com.telbeno.cabinet.events;
using com.telbeno.common.fsm;
using com.telbeno.common.log;
using UnityEngine;

namespace com.telbeno.cabinet.fsm
{
    public class GameFSM : SimpleFSM<GameState, GameStateEvent>
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameFSM));

        private ConcurrentQueue<GameStateEvent> gameEvents = new ConcurrentQueue<GameStateEvent>();

        public static GameFSM AddToScene(Transform parent = null)
        {
            GameObject go = new GameObject("GameFSM");
            go.transform.SetParent(parent);
            GameFSM fsm = go.AddComponent<GameFSM>();
            fsm.onTransition = delegate (GameState gameState)
            {
                HydraLogger.playerCurrentState = gameState.ToString();
            };
            return fsm;
        }

        public void DispatchEventInStates(GameEventType type, object data = null)
        {
            logger.PLAYER_DEBUG(LogCategory.CORE, "Dispatching event: ", type);
            // Events dispatched while no state is current are dropped rather than queued.
            if (base.currentState != null)
            {
                gameEvents.Enqueue(new GameStateEvent(type, data));
            }
        }

        public void ProcessEvents()
        {
            // Drains the queue before the state update; events enqueued during this loop are also
            // delivered in the same call.
            while (gameEvents.Count > 0)
            {
                if (gameEvents.TryDequeue(out var result))
                {
                    base.currentState.processInternalEvents(result);
                }
            }

            // The null-conditional skips the update when no state is current.
            base.currentState?.onStateUpdate(Time.deltaTime);
        }
    }
}
