/*
 * Runs the Pix operation screen. On entry it starts the status checker, clears the disabled
 * reason, sends a keep-alive, subscribes to game events and shows the QR screen. Each keep-alive
 * reply schedules the next one after pixKeepAliveInterval milliseconds through the scheduler,
 * unless the status is not active; in that case the token is cleared and the cabinet disabled.
 * Pix-in and pix-out answers update credits when paid or processed and are forwarded to the game
 * as events, and failures are forwarded with their response. Drop notifications are postponed for
 * every state event.
 */
using System;

using com.telbeno.common.log;
using com.telbeno.common.network;

using com.telbeno.cabinet.network;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetPixOperationBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetPixOperationBehaviour));

        public override CabinetState runInState => CabinetState.PIX_OPERATION;

        public override void OnStateEnter()
        {
            Cabinet.status.startChecker();
            Cabinet.status.currentDisabledReason = null;

            // Starts keep alive to authenticate the connection
            Cabinet.network.pixKeepAlive();

            // The callback is registered before the QR screen event is dispatched, and it is
            // removed in OnStateExit.
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_SHOW_QR_SCREEN);
        }

        #region Event handlers
        private void OnGameEvent(GameEvent gameEvent)
        {
            // Only shared game-event handling applies in this state.
            handleCommonGameEvents(gameEvent);
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);

            // Drop notifications are postponed for every event while Pix is in operation.
            postponeDrop(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_SUCCEDED:
                    PixKeepAliveAnswer keepAliveAnswer = (PixKeepAliveAnswer)stateEvent.Data;
                    // This is an exact, case-sensitive match. Unlike the enabled state's frame
                    // timer, the next keep-alive here is a one-shot scheduler call, and each reply
                    // schedules the one after it.
                    if (keepAliveAnswer.status.Equals("ativo"))
                    {
                        // update credit
                        int balance = Convert.ToInt32(keepAliveAnswer.balance);
                        Cabinet.model.updateCredits(balance);
                        Cabinet.model.pixKeepAliveStatusActive = true;

                        // The interval is read as milliseconds, so a value of 30000 delays the
                        // next keep-alive by 30 seconds.
                        scheduler.schedule(TimeSpan.FromMilliseconds(Cabinet.model.pixKeepAliveInterval), () =>
                        {
                            Cabinet.network.pixKeepAlive();
                        });
                    }
                    else
                    {
                        logger.DEBUG(LogCategory.PIX, "Pix keep alive disabled with status " + keepAliveAnswer.status);
                        logger.DEBUG(LogCategory.PIX, "Will clear pix token for reactivation");

                        // No next keep-alive is scheduled on this path, so the chain stops here.
                        Cabinet.model.pixKeepAliveStatusActive = false;
                        Cabinet.model.PixClearToken();
                        disableCabinet(CabinetDisableReasonType.PIX_CONNECTION_ERROR, "Pix system disabled");
                    }
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED:
                    logger.DEBUG(LogCategory.PIX, String.Format("Pix keep alive failed, will send again in {0}", Cabinet.model.pixKeepAliveInterval));
                    // A failed keep-alive is retried after one full interval.
                    scheduler.schedule(TimeSpan.FromMilliseconds(Cabinet.model.pixKeepAliveInterval), () =>
                    {
                        Cabinet.network.pixKeepAlive();
                    });
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_SUCCEDED:
                    // Only the first answer entry is used, so the list must hold at least one.
                    PixInAnswer pixInAnswer = ((ResponseWithAnswer<PixInAnswer>)stateEvent.Data).answer[0];

                    logger.DEBUG(LogCategory.PIX, "Pix in response succeded with status " + pixInAnswer.paystatus);

                    // paystatus may be null, so it is checked first. Credits change only for
                    // "paid", but interval and timeout are stored for any status.
                    if (pixInAnswer.paystatus != null && pixInAnswer.paystatus.Equals("paid"))
                    {
                        // update credits
                        int balance = Convert.ToInt32(pixInAnswer.balance);
                        Cabinet.model.updateCredits(balance);
                    }

                    Cabinet.model.pixInInterval = pixInAnswer.interval;
                    Cabinet.model.pixInTimeout = pixInAnswer.timeout;

                    // The game receives the answer after the credits and timings are updated.
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_IN_RESPONSE_SUCCEDED, pixInAnswer);
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_FAILED:
                    Response pixInFailedResponse = (Response)stateEvent.Data;
                    logger.DEBUG(LogCategory.PIX, "Pix in response failed with message " + pixInFailedResponse.message);

                    Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_IN_RESPONSE_FAILED, stateEvent.Data);
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_SUCCEDED:
                    // Only the first answer entry is used, so the list must hold at least one.
                    PixOutAnswer pixOutAnswer = ((ResponseWithAnswer<PixOutAnswer>)stateEvent.Data).answer[0];

                    logger.DEBUG(LogCategory.PIX, "Pix out response succeded with status " + pixOutAnswer.paystatus);

                    // Credits change only when paystatus is "processed"; a null paystatus is
                    // skipped.
                    if (pixOutAnswer.paystatus != null && pixOutAnswer.paystatus.Equals("processed"))
                    {
                        // update credits
                        int balance = Convert.ToInt32(pixOutAnswer.balance);
                        Cabinet.model.updateCredits(balance);
                    }

                    Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_OUT_RESPONSE_SUCCEDED, pixOutAnswer);
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_FAILED:
                    Response pixOutFailedResponse = (Response)stateEvent.Data;
                    logger.DEBUG(LogCategory.PIX, "Pix in response failed with message " + pixOutFailedResponse.message);

                    // The original response is forwarded so the game can read its message.
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_OUT_RESPONSE_FAILED, stateEvent.Data);
                    break;
            }
        }

        public override void OnStateExit()
        {
            // Undoes the checker and the callback set up in OnStateEnter.
            Cabinet.status.stopChecker();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
        }
        #endregion
    }
}
