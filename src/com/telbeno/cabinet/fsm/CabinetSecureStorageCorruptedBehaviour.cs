/*
 * Runs in CABINET_INVALID_STATE. Entering takes the matching hardware control context, drops the
 * session token, disables the network manager and logs a warning; exiting only releases the
 * context.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.common.fsm;
using com.telbeno.common.log;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetSecureStorageCorruptedBehaviour : FSMStateBehaviour<CabinetState, CabinetStateEvent>
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetSecureStorageCorruptedBehaviour));

        public override CabinetState runInState => CabinetState.CABINET_INVALID_STATE;

        public override void OnStateEnter()
        {
            Cabinet.hardwareControl.contextEnter(ControlContext.CABINET_INVALID_STATE, null);
            Cabinet.model.session_token = null;
            // Exit does not restore the session token or turn the network manager back on.
            Cabinet.network.networkManager.enabled = false;
            logger.WARNING(
                LogCategory.FSM, "ENTERED IN LOCKED STATE"
            );
        }

        public override void OnStateExit()
        {
            Cabinet.hardwareControl.contextExit(ControlContext.CABINET_INVALID_STATE);
        }
    }
}
