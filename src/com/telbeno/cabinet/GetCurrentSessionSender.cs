/*
 * Polls the server for the current session while the cabinet is idle. Each pass sleeps, then
 * checks SenderUtils.canSendData and the idle rule. If both hold, it GETs the session route with
 * the current session token. On a reply that passes isOK, it logs the first session's credit meter
 * in dollars and clears pendingSessionPostTicketConfirmation.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.common.network;
using System;
using System.Threading;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet {
    public class GetCurrentSessionSender : Sender {

        private static readonly ILog logger = LoggerFactory.getLogger (typeof (GetCurrentSessionSender));

        public static GetCurrentSessionSender instance = new GetCurrentSessionSender ();

        public GetCurrentSessionSender()
        {
            threadName = "Get Current Session Thread";
        }

        /// <summary>
        /// Idle requires three things: the cabinet FSM is CABINET_ENABLED, the game FSM is in LOBBY
        /// or BASE_GAME_IDLE, and no CASHIN hardware control context is held. Any other combination
        /// is not idle.
        /// </summary>
        private bool isInIdleState {
            get {
                if (Cabinet.FSM.isInState(CabinetState.CABINET_ENABLED))
                {
                    if (Cabinet.gameFSM.isInState(GameState.LOBBY) || Cabinet.gameFSM.isInState(GameState.BASE_GAME_IDLE))
                    {
                        return !Cabinet.hardwareControl.containsAny(ControlContext.CASHIN);
                    }
                }
                return false;
            }
        }

        public override void SenderLoop()
        {
            logger.DEBUG(LogCategory.SESSION, string.Format("GET CURRENT SESSION WAITING ({0} - {1})", Thread.CurrentContext.ContextID, Thread.CurrentThread.Name));
            // The ten-second sleep runs on every pass before any check, so it sets the polling
            // interval even when nothing is sent.
            Thread.Sleep(10000);
            if (SenderUtils.canSendData && isInIdleState)
            {
                try
                {
                    var route = Cabinet.network.networkManager.getRouteFor(CabinetNetwork.GET_CURRENT_SESSION_ROUTE, new System.Collections.Generic.Dictionary<string, string>() {
                        { "session_token", Cabinet.model.session_token }});
                    string url = Cabinet.network.networkManager.getUrlFor(CabinetNetwork.SERVER_ENDPOINT, route);
                    var request = StableNetworkManager.instance.httpGet(url, timeout: 10000).callAndWaitForEnd();
                    if (request.result.isAllOK)
                    {
                        var reply = request.result.deserialize<com.telbeno.common.network.ResponseWithAnswer<CabinetSessionAnswer>>();
                        if (isOK(reply))
                        {
                            var workingSession = reply.answer[0];
                            logger.DEBUG(LogCategory.SESSION, "GET CURRENT SESSION (" + MoneyUtils.centsToDollarString(workingSession.credit_meter) + ")");
                            // Idle is checked again because the state may have changed during the
                            // request; the flag is cleared only if the cabinet is still idle.
                            if (isInIdleState)
                            {
                                Cabinet.model.pendingSessionPostTicketConfirmation.ThreadSafeValue = false;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
