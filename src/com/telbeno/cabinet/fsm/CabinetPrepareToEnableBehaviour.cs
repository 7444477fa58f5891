/*
 * Runs while the cabinet is in PREPARE_TO_ENABLE and works through a chain of server requests
 * before choosing the next state. The chain is current session, site status, next voucher,
 * optional PIX authentication and balance, then terminal disable status. Each request returns a
 * Guid stored in step_1 to step_6, and a success handler acts only when stateEvent.Id matches its
 * stored step, so replies to other requests are ignored. Tilts, a closed quarter or location, drop
 * mode and jackpot locks can leave the chain early through an FSM transition or disableCabinet.
 * OnStateEnter registers the IO and game callbacks, and OnStateExit removes them.
 */
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.network;
using com.telbeno.common.fsm;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.network;
using System;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetPrepareToEnableBehaviour : BaseBehaviour
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetPrepareToEnableBehaviour));

        /// <summary>
        /// Set only by the first successful terminal disable reply and not cleared on exit. Until
        /// it is set, processTilts and the site checks return false.
        /// </summary>
        private bool terminalInitialized = false;

        private Guid step_1;
        private Guid step_2;
        private Guid step_3;
        private Guid step_4;
        private Guid step_5;
        private Guid step_6;

        public override CabinetState runInState
        {
            get { return CabinetState.PREPARE_TO_ENABLE; }
        }

        public override void OnStateEnter()
        {
            Cabinet.ioEvents.registerCallback(OnIoEvent);
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            TiltsHelper.startChecker();

            Cabinet.networkPoll.StartPolling(
                "session_token", Cabinet.model.session_token
            );

            // A pending ticket takes priority: the state changes before any tilt check or session
            // request is made.
            if (PrinterHelper.checkAndUpdatePendingTicket())
            {
                Cabinet.FSM.Go(CabinetState.PENDING_TICKET_CONFIRMATION);
                return;
            }

            // While terminalInitialized is still false, processTilts returns false, so on this
            // instance's first entry the session request is always sent.
            if (!processTilts())
                step_1 = Cabinet.network.getCurrentSession();
        }

        private bool processTilts()
        {
            // Returning true tells callers the cabinet has been disabled and the request chain
            // must stop.
            if (terminalInitialized && Cabinet.model.siteStatusInitialized() && Cabinet.status.tilts.hasTilts)
            {
                disableCabinet(CabinetDisableReasonType.TILT_ERROR, "tilt spotted");
                return true;
            }

            return false;
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            handleCommonGameEvents(gameEvent);

            switch (gameEvent.EventType)
            {
                case GameEventType.CABINET_PERFORM_CASHOUT:
                    // Being offline or having printer problems sends the cashout to
                    // CASHOUT_OFFLINE; otherwise it goes to the regular CASHOUT state.
                    if (Cabinet.status.Offline || Cabinet.status.HasPrinterIssues)
                        Cabinet.FSM.Go(CabinetState.CASHOUT_OFFLINE);
                    else
                        Cabinet.FSM.Go(CabinetState.CASHOUT);
                    break;

                case GameEventType.GAME_CABINET_TILTS_STATUS:
                    // Before the terminal is initialized, this re-evaluation does nothing.
                    processTilts();
                    break;

            }
        }

        private void OnIoEvent(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);
            handleBillAcceptorCashinExit(ioEvent);

            // A printed ticket completes the cashout: the PROCESSING_CASHOUT context is exited and
            // the credits are reset before moving to CABINET_DISABLED.
            if (ioEvent.EventType == IOEventType.TICKET_PRINTED)
            {
                PrinterHelper.showTicketPrintInScreen();

                Cabinet.hardwareControl.contextExit(ControlContext.PROCESSING_CASHOUT);
                resetCreditsMeter();
                Cabinet.FSM.Go(CabinetState.CABINET_DISABLED);
            }
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            // The shared handlers run before the switch for every event type, whatever its Id.
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);
            handleDropImmediately(stateEvent);
            disableCabinetIfLostInternetConnectivity(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.GET_CURRENT_SESSION_SUCEEDED:
                    {
                        // A reply whose Id differs from step_1 falls through to break with no
                        // effect.
                        if (stateEvent.Id == step_1)
                        {
                            CabinetSessionAnswer session = stateEvent.Data as CabinetSessionAnswer;
                            // A jackpot lock wins only when no play has started; otherwise the
                            // chain continues with the site status request.
                            if (session.jackpot_lock > 0 && !Cabinet.status.playStarted)
                                Cabinet.FSM.Go(CabinetState.JACKPOT_LOCKED);
                            else
                                step_2 = Cabinet.network.getSiteStatus();
                        }
                        break;
                    }

                case CabinetStateEventType.GET_CURRENT_SESSION_FAILED:
                    {
                        // Failure replies are not matched against a step Guid, so any reply of
                        // this type disables the cabinet with a reason taken from the response.
                        disableCabinetWithReasonByMessage(stateEvent.Data as Response);
                        break;
                    }

                case CabinetStateEventType.GET_SITE_STATUS_SUCCEEDED:
                    {
                        if (stateEvent.Id == step_2)
                        {
                            // Drop mode leaves for DROP; otherwise the drop phase is reset to NONE
                            // before the remaining checks.
                            if (isInDropMode())
                            {
                                Cabinet.FSM.Go(CabinetState.DROP);
                                break;
                            }
                            else
                                Cabinet.status.currentDropPhase = DropPhase.NONE;

                            //Check for single lan fault here.
                            if (terminalInitialized && processTilts())
                                break;

                            // A closed quarter or location has already triggered a cashout, a
                            // jackpot lock or a disable, so no voucher request is made.
                            if (processSiteSituation())
                                break;

                            step_3 = Cabinet.network.getNextVoucher();
                        }
                    }
                    break;

                case CabinetStateEventType.GET_SITE_STATUS_FAILED:
                    {
                        disableCabinetWithReasonByMessage(stateEvent.Data as Response);
                        break;
                    }

                case CabinetStateEventType.GET_NEXT_VOUCHER_SUCEEDED:
                    {
                        if (stateEvent.Id == step_3)
                        {
                            // The payload is read at index 0 for the voucher token and index 1 for
                            // the jackpot voucher token, so it needs at least two entries.
                            long[] voucherTokens = (long[])stateEvent.Data;
                            Cabinet.model.nextVoucherToken.Value = voucherTokens[0];
                            Cabinet.model.nextJackpotVoucherToken.Value = voucherTokens[1];
                            // Without PIX the chain skips steps 4 and 5 and asks for terminal
                            // disable status directly, still through step_6.
                            if (Cabinet.model.IsPixInstalled)
                            {
                                step_4 = Cabinet.network.pixAuth();
                            }
                            else
                            {
                                step_6 = Cabinet.network.getTerminalDisable();
                            }
                        }
                        break;
                    }

                case CabinetStateEventType.GET_PIX_AUTHENTICATION_SUCEEDED:
                    {
                        if (stateEvent.Id == step_4)
                        {
                            PixAuthAnswer PixAuthData = (PixAuthAnswer)stateEvent.Data;
                            // On success the PIX token and keep-alive interval are stored; any
                            // other error code uninstalls PIX. The balance request is sent in both
                            // cases.
                            if (PixAuthData.error == (int)PixErrors.NO_ERROR)
                            {
                                Cabinet.model.pixToken = PixAuthData.token;
                                Cabinet.model.pixKeepAliveInterval = PixAuthData.keepinterval;

                            }
                            else
                            {
                                Cabinet.model.PixUninstall();
                            }
                            step_5 = Cabinet.network.pixGetBalance();
                        }
                        break;
                    }

                case CabinetStateEventType.GET_PIX_GETBALANCE_SUCEEDED:
                    {
                        if (stateEvent.Id == step_5)
                        {
                            step_6 = Cabinet.network.getTerminalDisable();
                        }

                        break;
                    }

                case CabinetStateEventType.GET_NEXT_VOUCHER_FAILED:
                    {
                        Cabinet.model.nextVoucherToken.Value = 0; //avoid false positive voucher loss protocols
                        Cabinet.model.nextJackpotVoucherToken.Value = 0;
                        disableCabinetWithReasonByMessage(stateEvent.Data as Response);
                        break;
                    }

                case CabinetStateEventType.GET_TERM_DISABLE_SUCCEEDED:
                    {
                        if (stateEvent.Id == step_6)
                        {
                            TerminalDisableAnswer disableMessage = ((TerminalDisableAnswer)stateEvent.Data);
                            // terminalEnabled is recorded before any early exit below, so it
                            // reflects the reply even when a tilt or a closed site stops the
                            // chain.
                            Cabinet.status.terminalEnabled = (disableMessage.enabled == 1);

                            // The first reply sets terminalInitialized, so the tilt and site
                            // checks that returned false earlier in the chain run for real here.
                            if (!terminalInitialized)
                            {
                                terminalInitialized = true;

                                //Redundancy check for single LAN fault scenario
                                if (processTilts() || processSiteSituation())
                                    break;
                            }

                            // Drop mode is checked again here, after the earlier check on the site
                            // status reply.
                            if (isInDropMode())
                            {
                                Cabinet.FSM.Go(CabinetState.DROP);
                                break;
                            }

                            // Only enabled == 1 enables the cabinet; any other value disables it
                            // as TERMINAL_DISABLED.
                            if (disableMessage.enabled == 1)
                                Cabinet.FSM.Go(CabinetState.CABINET_ENABLED);
                            else
                                disableCabinet(CabinetDisableReasonType.TERMINAL_DISABLED, "Device disabled");
                        }
                        break;
                    }

                case CabinetStateEventType.GET_TERM_DISABLE_FAILED:
                    {
                        disableCabinetWithReasonByMessage(stateEvent.Data as Response);
                        break;
                    }

                // These events end with no further request and no transition, so the chain stays
                // where it stopped.
                case CabinetStateEventType.GET_PIX_AUTHENTICATION_FAILED:
                case CabinetStateEventType.GET_PIX_GETBALANCE_FAILED:
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED:
                case CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED:
                default:
                    {
                        break;
                    }
            }
        }

        private bool processSiteSituation()
        {
            // The quarter check runs first; the location check runs only when processQuarterClosed
            // returns false, because || stops at the first true.
            return processQuarterClosed() || processLocationClosed();
        }

        private bool processLocationClosed()
        {
            if (terminalInitialized &&
                Cabinet.model.siteStatus != null &&
                Cabinet.model.siteStatus.siteStatus.open == 0)
            {
                // If credits remain on the meter, a closed location forces a cashout, or
                // JACKPOT_LOCKED when a jackpot ticket print is pending. With no credits the
                // cabinet is disabled.
                if (Cabinet.model.credit_meter > 0)
                {
                    if (Cabinet.model.pendingJackpotTicketPrint.Value)
                    {
                        Cabinet.FSM.Go(CabinetState.JACKPOT_LOCKED);
                    }
                    else
                    {
                        Cabinet.model.completeCashoutSoundPendingPlay = true;
                        Cabinet.FSM.Go(CabinetState.CASHOUT);
                    }
                }
                else
                {
                    disableCabinet(CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR, "Location not open");
                }
                // Every closed-location branch returns true, so callers stop the request chain.
                return true;
            }

            return false;
        }

        private bool processQuarterClosed()
        {
            if (terminalInitialized && Cabinet.model.quarterNotOpened())
            {
                // Applies the same credit rule as a closed location, but without the pending
                // jackpot ticket branch.
                if (Cabinet.model.credit_meter > 0)
                {
                    Cabinet.model.completeCashoutSoundPendingPlay = true;
                    Cabinet.FSM.Go(CabinetState.CASHOUT);
                }
                else
                    disableCabinet(CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR, "Quarter not open");

                return true;
            }

            return false;
        }

        public override void OnStateExit()
        {
            TiltsHelper.stopChecker();

            Cabinet.ioEvents.unregisterCallback(OnIoEvent);
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
        }
    }
}
