/*
 * Runs the cabinet while it is enabled for play. On entry it subscribes to game and IO events,
 * announces the enabled state, starts the status checker, sends a first Pix keep-alive and takes
 * the CABINET_ENABLED hardware-control context; OnStateExit releases these. Bill and voucher
 * insertions become ESCROW entries in the model's current bill state, or the item is returned when
 * a cashout is running, the printer cannot print or voucher input is off. Play requests are
 * checked, stored as the current play and then sent to the server or logged locally; the server's
 * reply arrives as a state event that updates the last play, the audit log and the game FSM.
 * OnStateUpdate drives a frame-based keep-alive timer that is paused while a request is
 * outstanding and restarted by its response.
 */
using System;
using com.telbeno.common.io;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.common.model;
using com.telbeno.common.network;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.cabinet.log;
using com.telbeno.common.clock;

namespace com.telbeno.cabinet.fsm
{
    /// <summary>
    /// State behaviour bound to CABINET_ENABLED through runInState. Its two callbacks are
    /// registered in OnStateEnter and removed in OnStateExit, so they only receive events while
    /// this state is current.
    /// </summary>
    public class CabinetEnabledBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetEnabledBehaviour));

        //control control pix keep alive routine
        private bool isPixKeepAliveActive = true;
        /// <summary>
        /// This and isPixKeepAliveActive form the keep-alive timer. While the flag is set,
        /// OnStateUpdate adds frame time here in milliseconds and sends a keep-alive once the sum
        /// reaches Cabinet.model.pixKeepAliveInterval.
        /// </summary>
        private float pixKeepAliveElapsedTime = 0f;

        public override CabinetState runInState { get { return CabinetState.CABINET_ENABLED; } }

        public override void OnStateEnter()
        {
            // Both callbacks must be registered before the dispatch below so that replies to
            // GAME_CABINET_ENABLED are not missed.
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.ioEvents.registerCallback(OnIOEvent);

            Cabinet.gameEvents.dispatch(GameEventType.GAME_CABINET_ENABLED);
            Cabinet.status.startChecker();
            // The cabinet is enabled now, so any reason stored by an earlier disable is cleared.
            Cabinet.status.currentDisabledReason = null;

            // The first keep-alive goes out at once instead of after a full interval. If Pix is
            // not authenticated, it only restarts the timer.
            SendPixKeepAliveRequest();

            // The context is entered with a null key handler and is released by contextExit in
            // OnStateExit.
            Cabinet.hardwareControl.contextEnter(ControlContext.CABINET_ENABLED, null);
        }

        #region event handlers
        private void OnIOEvent(IOEvent ioEvent)
        {
            // Shared IO handling runs first, then the cases below, and
            // handleBillAcceptorCashinExit runs last for every IO event.
            handleCommonIOEvents(ioEvent);

            switch (ioEvent.EventType)
            {
                case IOEventType.BILLVALIDATOR_CASHIN:
                    // The printer status is read once per cash-in. Each printer check below
                    // refuses the bill and also disables the cabinet, while any other printer
                    // status lets the bill proceed.
                    TicketPrinterStatus printerSts = Cabinet.HAL.ticketprinter.status();
                    // During a cashout the bill is returned, but the cabinet stays enabled.
                    if (Cabinet.hardwareControl.containsAny(ControlContext.CASHOUT))
                    {
                        logger.DEBUG(LogCategory.BILL_ACCEPTOR, "Attempt to escrow a bill during a cashout, ignoring");
                        Cabinet.HAL.billacceptor.returnBill();
                    }
                    else if (printerSts.type == TicketPrinterStatusType.ERROR_OUT_OF_PAPER)
                    {
                        // Printer problems disable the cabinet before the bill is handed back.
                        disableCabinet(CabinetDisableReasonType.BILLACCEPTOR_ERROR, "Printer Out of Paper. Cannot accept bills");
                        Cabinet.HAL.billacceptor.returnBill();
                    }
                    else if(printerSts.type == TicketPrinterStatusType.ERROR_PAPER_JAM)
                    {
                        disableCabinet(CabinetDisableReasonType.BILLACCEPTOR_ERROR, "Printer Paper JAM. Cannot accept bills");
                        Cabinet.HAL.billacceptor.returnBill();
                    }
                    else if(printerSts.type == TicketPrinterStatusType.NOT_READY)
                    {
                        disableCabinet(CabinetDisableReasonType.BILLACCEPTOR_ERROR, "Printer Not Available. Cannot accept bills");
                        Cabinet.HAL.billacceptor.returnBill();
                    }
                    else
                    {
                        // The model is set to ESCROW before holdBill, so the bill state already
                        // exists when the acceptor reports back.
                        BillState cashIn = new BillState();
                        cashIn.status = BillState.BillStateStatus.ESCROW;
                        cashIn.type = BillState.BillStateType.BILL;
                        // For a cash-in event the payload is the bill amount as an int. The cast
                        // throws if another type arrives.
                        cashIn.amount = (int)ioEvent.Data;

                        //model updated on billacceptor rules
                        Cabinet.model.currentBillState.Value = cashIn;

                        LogHelper.addBillValidatorCashInLog(cashIn.amount, false);

                        // The bill is held in escrow here, not stacked; stacking is left to later
                        // bill-acceptor handling.
                        Cabinet.HAL.billacceptor.holdBill();
                    }
                    break;
                case IOEventType.TICKET_IN:

                    // Only the value 1 enables vouchers. Any other value shows an alert and
                    // returns the ticket.
                    if(Cabinet.model.siteConfig.tito == 1)
                    {
                        // For TICKET_IN the payload is the barcode as a long. The voucher entry
                        // carries no amount, only the barcode.
                        long barcode = (long)ioEvent.Data;
                        BillState voucher = new BillState();
                        voucher.status = BillState.BillStateStatus.ESCROW;
                        voucher.type = BillState.BillStateType.VOUCHER;
                        voucher.barcode = barcode;

                        //model updated on billacceptor rules
                        Cabinet.model.currentBillState.Value = voucher;
                        LogHelper.addVoucherEscrowLog(barcode);
                    }
                    else
                    {
                        Cabinet.gameEvents.dispatch<string>(GameEventType.GAME_ALERT, "Inserção de voucher desabilitada.");
                        Cabinet.HAL.billacceptor.returnBill();
                    }
                    break;
            }

            // Runs after the switch for every IO event, including those that match no case above.
            handleBillAcceptorCashinExit(ioEvent);
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            // Shared game-event handling runs before the cases specific to this state.
            handleCommonGameEvents(gameEvent);

            switch (gameEvent.EventType)
            {
                case GameEventType.GAME_CABINET_TILTS_STATUS:
                    // A tilt report disables the cabinet only when tilts are present. A report
                    // with no tilts does nothing here.
                    if (Cabinet.status.tilts.hasTilts)
                    {
                        disableCabinet(CabinetDisableReasonType.TILT_ERROR, "tilt spotted");
                    }
                    break;
                case GameEventType.CABINET_EXIT_CASHOUT:
                    LogHelper.saveHistoricalLog("EXITED CASHOUT");
                    break;
                case GameEventType.CABINET_PERFORM_CASHOUT:
                    // Leaving for CASHOUT triggers OnStateExit, which unregisters these callbacks.
                    Cabinet.FSM.Go(CabinetState.CASHOUT);
                    break;
                case GameEventType.CABINET_AUTOPLAY_ADD_CASH:
                    // Autoplay cash skips escrow and the acceptor. It is built directly as
                    // STACKING, kept in autoplayBillState, the current bill state is reset, and
                    // the amount and guid are sent to the server as strings.
                    int amount = (int)gameEvent.Data;

                    BillState autoCashIn = new BillState();
                    autoCashIn.status = BillState.BillStateStatus.STACKING;
                    autoCashIn.type = BillState.BillStateType.BILL;
                    autoCashIn.amount = amount;

                    Cabinet.model.autoplayBillState = autoCashIn;

                    Cabinet.model.resetBillState();

                    Cabinet.network.autoplayAddCash(System.Convert.ToString(autoCashIn.amount), autoCashIn.guid.ToString());
                    break;
                case GameEventType.CABINET_CONSUME_TICKET:
                    // The checks run in order and the first failing one wins. Example: a non-local
                    // play with wager 500 and credit_meter 300 for an active game gives "not
                    // enough credits". A local play skips the credit check.
                    PlayTicketData playData = (PlayTicketData)gameEvent.Data;
                    string forbiddenReason = null;

                    // A null wager for the game id means the game no longer has an active wager.
                    if (!Cabinet.model.wager(playData.gameId).HasValue)
                    {
                        forbiddenReason = "game not active anymore";
                    }
                    else if (playData.wager > Cabinet.model.credit_meter && !playData.local)
                    {
                        forbiddenReason = "not enough credits";
                    }
                    else if (Cabinet.status.inGame)
                    {
                        forbiddenReason = "there is a play already being processed";
                    }

                    if (forbiddenReason != null)
                    {
                        // A forbidden play only emits the reason; no play is recorded and the game
                        // FSM is not told.
                        emitGamePlayForbidden(forbiddenReason);
                    }
                    else
                    {
                        // startGameplay runs first so currentPlay and the start timestamp are set
                        // before the game FSM handles the event.
                        startGameplay(playData);
                        Cabinet.gameFSM.DispatchEventInStates(gameEvent.EventType, gameEvent.Data);
                    }

                    break;
                default: break;
            }
        }

        /// <summary>
        /// Records the play and its start time. A remote play is sent to the server and audited
        /// when CONSUME_TICKET_SUCCEEDED arrives; a local play is audited at once with credit_meter
        /// as both the pre- and post-balance.
        /// </summary>
        private void startGameplay(PlayTicketData data)
        {
            Cabinet.model.currentPlay = data;
            Cabinet.model.startGameplayTimestamp = GlobalClock.NowAsTimestamp();

            if (!data.local)
            {
                Cabinet.network.pixConsumeTicket(data);
            }
            else
            {
                addGameRecallLog(Cabinet.model.credit_meter, data.wager, Cabinet.model.credit_meter);
            }
        }

        /// <summary>
        /// Reads currentPlay and startGameplayTimestamp from the model, so startGameplay must have
        /// set them first.
        /// </summary>
        private void addGameRecallLog(int preBalance, int wager, int postBalance)
        {
            GameRecallLog log = new GameRecallLog(Cabinet.model.currentPlay, Cabinet.model.startGameplayTimestamp, preBalance, wager, postBalance);
            Cabinet.ramManager.auditLogPlay(log);
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            // Shared state events and network errors are handled, then loss of internet
            // connectivity is checked, before the cases below.
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);

            disableCabinetIfLostInternetConnectivity(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.CONSUME_TICKET_FAILED:
                    // The failure response is passed on unchanged to the shared handler.
                    handleConsumeTicketFailed((Response)stateEvent.Data);

                    break;
                case CabinetStateEventType.CONSUME_TICKET_SUCEEDED:
                    GamePlayResultsAnswer gamePlayResult = (GamePlayResultsAnswer)stateEvent.Data;

                    // balance must hold at least three entries: index 0 is the pre-balance, 1 the
                    // balance after the wager and 2 the post-balance.
                    int preBalance = gamePlayResult.balance[0];
                    // Example: balance [1000, 900, 1150] logs pre-balance 1000, wager 1000 - 900 =
                    // 100 and post-balance 1150.
                    int balanceAfterWager = gamePlayResult.balance[1];
                    int postBalance = gamePlayResult.balance[2];

                    Cabinet.model.lastPlay = gamePlayResult;

                    Cabinet.model.lastPlaySummary.Value = new GamePlaySummary(gamePlayResult);

                    // The ticket id is copied into currentPlay before the audit log is built, so
                    // the record carries it.
                    Cabinet.model.currentPlay.ticketId = Cabinet.model.lastPlaySummary.Value.ticket_id;

                    addGameRecallLog(preBalance, preBalance - balanceAfterWager, postBalance);

                    // The game FSM is told only after the model and audit log hold the result.
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_CONSUME_TICKET_SUCCEEDED, gamePlayResult);
                    break;
                case CabinetStateEventType.TERMINAL_DISABLE_NOTIFICATION:
                    TerminalDisableNotification notification = (TerminalDisableNotification)stateEvent.Data;
                    // Only 1 marks the terminal enabled. Only 0 disables the cabinet; any other
                    // value clears terminalEnabled without disabling.
                    Cabinet.status.terminalEnabled = notification.enabled == 1;
                    if (notification.enabled == 0)
                    {
                        disableCabinet(CabinetDisableReasonType.TERMINAL_DISABLED, "Device disabled");
                    }
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_SUCCEDED:
                    PixKeepAliveAnswer keepAliveAnswer = (PixKeepAliveAnswer)stateEvent.Data;
                    // The status check is an exact, case-sensitive match. On success the balance
                    // string becomes the credit meter and the timer restarts for the next
                    // keep-alive.
                    if (keepAliveAnswer.status.Equals("ativo"))
                    {
                        // update credit
                        int balance = Convert.ToInt32(keepAliveAnswer.balance);
                        Cabinet.model.updateCredits(balance);
                        Cabinet.model.pixKeepAliveStatusActive = true;

                        RestartPixKeepAliveTimer();
                    }
                    else
                    {
                        logger.DEBUG(LogCategory.PIX, "Pix keep alive disabled with status " + keepAliveAnswer.status);
                        logger.DEBUG(LogCategory.PIX, "Will clear pix token for reactivation");

                        // The timer is not restarted on this path. It stays paused from
                        // SendPixKeepAliveRequest, so no further keep-alives are sent from this
                        // state.
                        Cabinet.model.pixKeepAliveStatusActive = false;
                        Cabinet.model.PixClearToken();
                        disableCabinet(CabinetDisableReasonType.PIX_CONNECTION_ERROR, "Pix system disabled");
                    }
                    break;
                case CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED:
                    logger.DEBUG(LogCategory.PIX, String.Format("Pix keep alive failed, will send again in {0}", Cabinet.model.pixKeepAliveInterval));
                    // A failed keep-alive is retried after one full interval.
                    RestartPixKeepAliveTimer();
                    break;
                case CabinetStateEventType.GET_PIX_AUTHENTICATION_SUCEEDED:
                // Success and failure share one path because the payload decides. A null payload
                // or any error code other than NO_ERROR uninstalls Pix, and GAME_PIX_AUTH_RESPONSE
                // is dispatched either way.
                case CabinetStateEventType.GET_PIX_AUTHENTICATION_FAILED:
                    PixAuthAnswer pixCode = (PixAuthAnswer)stateEvent.Data;
                    if (pixCode != null && pixCode.error == (int)PixErrors.NO_ERROR)
                    {
                        Cabinet.model.pixToken = pixCode.token;
                        // This interval paces the timer in OnStateUpdate and is read as
                        // milliseconds.
                        Cabinet.model.pixKeepAliveInterval = pixCode.keepinterval;
                    } else
                    {
                        Cabinet.model.PixUninstall();
                    }
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_PIX_AUTH_RESPONSE);
                    break;
            }

            // The drop is postponed while a game loads or a bill is past escrow. Example: a bill
            // in STACKING postpones it, while a bill still in ESCROW or no bill lets it run now
            // unless a game is loading.
            if (isStartDropNotification(stateEvent))
            {
                // if game is loading should wait until current play is finished to do the drop
                // no matter what is sent by backend
                // if there is a ticket in bill acceptor we should wait for print and cashout application
                // and we should handle if the ticket fails to be printed
                if (Cabinet.status.isGameLoading || Cabinet.model.currentBillState.Value != null && Cabinet.model.currentBillState.Value.status != BillState.BillStateStatus.ESCROW)
                {
                    postponeDrop(stateEvent);
                }
                else
                {
                    handleDropImmediately(stateEvent);
                }
            }
        }

        public override void OnStateExit()
        {
            // Undoes what OnStateEnter set up: the checker, both callbacks and the hardware
            // context.
            Cabinet.status.stopChecker();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            Cabinet.ioEvents.unregisterCallback(OnIOEvent);
            Cabinet.hardwareControl.contextExit(ControlContext.CABINET_ENABLED);
        }

        #endregion

        public override void OnStateUpdate()
        {
            if (isPixKeepAliveActive)
            {
                // deltaTime is in seconds, so it is scaled to milliseconds. At 60 fps about 16.7
                // is added per frame, so an interval of 30000 fires after about 1800 frames.
                pixKeepAliveElapsedTime += UnityEngine.Time.deltaTime * 1000f;
                if (pixKeepAliveElapsedTime >= Cabinet.model.pixKeepAliveInterval)
                {
                    // The counter is reset before sending, so the next interval is measured from
                    // this send.
                    pixKeepAliveElapsedTime = 0.0f;
                    SendPixKeepAliveRequest();
                }
            }
        }

        private void SendPixKeepAliveRequest()
        {
            // When Pix is not authenticated or the QR-code context owns the hardware, nothing is
            // sent. The timer restarts and the check repeats one interval later.
            if (!Cabinet.model.IsPixAuthenticated || Cabinet.hardwareControl.ContextOwner == ControlContext.PIX_QRCODE)
            {
                RestartPixKeepAliveTimer();
                return;
            }
            // The timer is paused so OnStateUpdate sends nothing more until a success or failure
            // response restarts it.
            isPixKeepAliveActive = false;
            Cabinet.network.pixKeepAlive();
        }

        private void RestartPixKeepAliveTimer()
        {
            isPixKeepAliveActive = true;
            pixKeepAliveElapsedTime = 0.0f;
        }
    }
}
