/*
 * Placeholder state for INVALID. It derives from State directly, not from BaseGameBehavior, so it
 * registers no event callbacks and ignores every internal event.
 */
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.fsm;
using com.telbeno.common.log;

namespace com.telbeno.cabinet.gamefsm
{
    public class GameInvalidStateBehaviour : State<GameState, GameStateEvent>
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GameInvalidStateBehaviour));

        public override GameState getState()
        {
            return GameState.INVALID;
        }

        public override void processInternalEvents(GameStateEvent eventObj)
        {
        }

        public override void onStateEnter()
        {
            logger.DEBUG(LogCategory.DOOR, "entering in game invalid state");
        }
    }
}
