/*
 * Runs while the cabinet is in CABINET_DISABLED. On entry it copies tilt and offline status into
 * the shared disable reason, sends it to the game, and picks a recovery path from the reason type
 * and original state: an immediate or delayed jump to another state, a scheduled re-enable
 * attempt, or offline recovery. Most paths end in tryToReenableCabinet, which chooses the next
 * state or, while tilts remain, sends an updated reason. State, game and IO events call it again
 * when connectivity, terminal, site or tilt status changes. A 60-second timer restarts wired
 * Ethernet adapters and renews IP while the cabinet reports offline.
 */
using System;
using System.Collections.Generic;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.model;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.log;
using System.Diagnostics;
using com.telbeno.common.model;
using com.telbeno.common.network;
using Random = System.Random;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using System.Timers;



namespace com.telbeno.cabinet.fsm
{
    class CabinetDisabledBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Used only for DEBUG-level network and state messages; every caught exception in this
        /// class is logged here and not rethrown.
        /// </summary>
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetDisabledBehaviour));
        /// <summary>
        /// Enabled = true starts the timer when the object is built, not only on OFFLINE_ERROR
        /// entry. AutoReset makes it fire every 60 000 ms until Stop is called. Elapsed runs on a
        /// thread-pool thread, so NetworkAvailabilityCheck and its Thread.Sleep calls never block
        /// the state machine's thread.
        /// </summary>
        System.Timers.Timer _timer = new System.Timers.Timer()
        {
            Enabled = true,
            AutoReset = true,
            Interval = TimeSpan.FromSeconds(60).TotalMilliseconds
        };
        /// <summary>
        /// Maps the enable flag to the value passed as netsh's admin= argument.
        /// </summary>
        private static readonly Dictionary<bool, string> _commands = new Dictionary<bool, string>()
        {
            { true, "enabled" },
            { false, "disabled" }
        };
        /// <summary>
        /// Maps the enable flag to the verb shown in ActivateAdapter's log lines.
        /// </summary>
        private static readonly Dictionary<bool, string> _messages = new Dictionary<bool, string>()
        {
            { true, "activate" },
            { false, "deactivate" }
        };
        /// <summary>
        /// Only interfaces of these wired Ethernet types are restarted; wireless, loopback and
        /// other adapter types are left alone.
        /// </summary>
        private static readonly List<NetworkInterfaceType> _typesofAdapters = new List<NetworkInterfaceType>()
        {
            NetworkInterfaceType.Ethernet,
            NetworkInterfaceType.Ethernet3Megabit,
            NetworkInterfaceType.GigabitEthernet
        };
        /// <summary>
        /// Fixed System32 paths; both helper methods check Exists first and do nothing if the tool
        /// is absent.
        /// </summary>
        private static readonly FileInfo netsh = new FileInfo(@"C:\Windows\System32\netsh.exe");
        private static readonly FileInfo ipconfig = new FileInfo(@"C:\Windows\System32\ipconfig.exe");
        public CabinetDisabledBehaviour()
        {
            // Each tick checks connectivity, and the check itself stops the timer once the cabinet
            // is back online.
            _timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                NetworkAvailabilityCheck();
            };
        }

        /// <summary>
        /// Runs ipconfig twice, waiting for each run to exit, and logs whether its exit code was
        /// zero.
        /// </summary>
        private void ReleaseandRenewIPConfiguration()
        {
            try
            {
                if (ipconfig.Exists)
                {
                    using (Process process = new Process())
                    {
                        // Order matters: addresses are released before they are renewed. One
                        // Process object is reused, and only its Arguments change between the two
                        // starts.
                        string[] arguments = { "/release", "/renew" };
                        process.StartInfo = new ProcessStartInfo()
                        {
                            FileName = ipconfig.FullName,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        };
                        foreach (string argument in arguments)
                        {
                            process.StartInfo.Arguments = argument;
                            if (process.Start())
                            {
                                process.WaitForExit();
                                // After WaitForExit returns this is true, so ExitCode can be read;
                                // 0 is logged as succeeded and anything else as failed.
                                if (process.HasExited)
                                {
                                    string status = process.ExitCode == 0 ? "succeeded" : "failed";
                                    // Substring(1) drops the leading slash, so the log reads
                                    // "release" or "renew".
                                    logger.DEBUG(LogCategory.NETWORK, $"Attempting to {argument.Substring(1)} IP Configuration on network interfaces has {status}!");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining steps and is only logged.
                logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} call has failed!");
            }
        }
        /// <summary>
        /// Builds a netsh command such as interface set interface name="Ethernet" admin=disabled
        /// when enable is false, and waits for it to finish.
        /// </summary>
        private void ActivateAdapter(string interfaceName, bool enable = true)
        {
            try
            {
                // The name is wrapped in double quotes on the command line, so a name that itself
                // contains a double quote is skipped; a null name passes this check.
                if (netsh.Exists && (interfaceName == null || !interfaceName.Contains("\"")))
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo = new ProcessStartInfo
                        {
                            FileName = netsh.FullName,
                            Arguments = string.Join(" ", "interface", "set", "interface", $"name=\"{interfaceName}\"", $"admin={_commands[enable]}"),
                            CreateNoWindow = true,
                            UseShellExecute = false
                        };
                        if (process.Start())
                        {
                            process.WaitForExit();
                            if (process.HasExited)
                            {
                                string status = process.ExitCode == 0 ? "succeeded" : "failed";
                                // Exit code 0 is reported as succeeded; any other code is reported
                                // as failed.
                                logger.DEBUG(LogCategory.NETWORK, $"Attempt to {_messages[enable]} the network interface \"{interfaceName}\" has {status}!");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} call to {_messages[enable]} the network interface \"{interfaceName}\" has failed!");
            }
        }
        /// <summary>
        /// Disables, waits, then re-enables the adapter, blocking the calling timer thread. With
        /// the default 2000 ms and three matching adapters, one check sleeps about 6 seconds in
        /// total.
        /// </summary>
        private void RestartAdapter(string interfaceName, int delayms = 2000)
        {
            ActivateAdapter(interfaceName, false);
            Thread.Sleep(delayms);
            ActivateAdapter(interfaceName, true);
        }

        /// <summary>
        /// Timer tick handler. While offline it restarts every wired adapter one after another and
        /// then renews IP configuration. Once online it stops the timer, so the ticks end.
        /// </summary>
        private void NetworkAvailabilityCheck()
        {
            try
            {
                // if we are offline, restart the network adapters
                if (Cabinet.status.Offline)
                {
                    var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    // Narrows the list to the wired types in _typesofAdapters before any restart.
                    networkInterfaces = networkInterfaces.Where(x => _typesofAdapters.Contains(x.NetworkInterfaceType)).ToArray();
                    if (networkInterfaces.Length > 0)
                    {
                        foreach (var networkInterface in networkInterfaces)
                        {
                            RestartAdapter(networkInterface.Name);
                        }
                        logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} succeeded!");
                        // Runs once after all adapters have been restarted, not once per adapter.
                        ReleaseandRenewIPConfiguration();
                    }
                    else
                    {
                        logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} did not find any device!");
                    }
                }
                else
                {
                    // Also reached on ticks that fire before any offline disable, since the timer
                    // starts running at construction.
                    _timer.Stop();
                    logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} was disabled!");
                }
            }
            catch (Exception ex)
            {
                logger.DEBUG(LogCategory.NETWORK, $"{System.Reflection.MethodBase.GetCurrentMethod().Name} has failed!");
            }
        }
        public override CabinetState runInState => CabinetState.CABINET_DISABLED;

        public override void OnStateEnter()
        {
            // Server polling is stopped for the disabled period; it is started again on
            // ACTIVATE_SUCCEEDED or KEEPALIVE_SUCCEEDED.
            Cabinet.networkPoll.StopPolling();

            Cabinet.gameFSM.DispatchEventInStates(GameEventType.CREDITS_UPDATED, Cabinet.model.credit_meter);

            CabinetDisableReason disableReason = Cabinet.status.currentDisabledReason;
            disableReason.currentTiltStatus = Cabinet.status.tilts;
            disableReason.offline = Cabinet.status.Offline;

            // An unenrolled device skips the rest of entry, so the game and IO callbacks are not
            // registered on this path.
            if (disableReason.message == "Device is not enrolled")
            {
                CabinetHelpers.clearUnenrollData();

                // When a game is loading, the method returns and the cabinet stays in this state
                // without any scheduled follow-up.
                if (Cabinet.hardwareControl.containsAny(ControlContext.GAME_LOADING))
                { // if game is loading (pressed touch), wait for game to load and then go to enroll
                    return;
                }

                Cabinet.status.currentDisabledReason = null; // hack to make sure we really go to enrollment
                Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                return;
            }
            else if (disableReason.originalState == CabinetState.ENROLLMENT)
            {
                // A clone is sent before the stored reason is cleared, so listeners still get the
                // enrollment error details.
                Cabinet.gameEvents.dispatch<CabinetDisableReason>(GameEventType.GAME_ENROLLMENT_ERROR, Cabinet.status.currentDisabledReason.clone());
                // hack to make sure we really go to enrollment
                Cabinet.status.currentDisabledReason = null;
                Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                return;
            }
            else if (disableReason.type == CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR && Cabinet.model.quarterNotOpened())
            {
                // QUARTER_NOT_OPEN_ERROR has no branch of its own below. It therefore goes to
                // drop, operator or original-state handling, or to the final 10-second
                // tryToReenableCabinet.
                disableReason.type = CabinetDisableReasonType.QUARTER_NOT_OPEN_ERROR;
            }

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.ioEvents.registerCallback(IoEvents);

            Cabinet.status.startChecker();

            // A clone is sent so later changes to the stored reason do not alter what listeners
            // received.
            CabinetDisableReason disabledReason = Cabinet.status.currentDisabledReason.clone();
            Cabinet.gameEvents.dispatch(GameEventType.GAME_CABINET_DISABLED, disabledReason);


            logger.PLAYER_DEBUG(LogCategory.GAMEPLAY, "Dispatching 'GAME_CABINET_DISABLED'");

            // Branch order sets priority. The first condition that matches picks the only recovery
            // path, and at most one scheduled action is queued per entry.
            if (disableReason.type == CabinetDisableReasonType.AUTHORIZATION_ERROR)
            {
                // Authorization errors restart activation at once, with the session flag and token
                // cleared.
                reactivate();
            }
            else if (disableReason.type == CabinetDisableReasonType.INVALID_VERSION || disableReason.type == CabinetDisableReasonType.PIX_CONNECTION_ERROR)
            {
                // in 5 seconds, retry activation. if we did not receive any request from server
                scheduler.schedule(TimeSpan.FromSeconds(5), () => { Cabinet.FSM.Go(CabinetState.ACTIVATION); }, false);
            }
            else if (disableReason.type == CabinetDisableReasonType.OFFLINE_ERROR)
            {
                // Begins adapter restarts every 60 seconds while offline, even if the jackpot
                // check below leaves the state.
                _timer.Start();
                // A pending jackpot ticket sends the cabinet to JACKPOT_LOCKED before any
                // reconnection attempt.
                if (hasJackpotPending())
                {
                    Cabinet.FSM.Go(CabinetState.JACKPOT_LOCKED);
                    return;
                }
                // After 5 seconds it retries activate when the session token is invalid and
                // keepalive otherwise. The offline flag is read right after the call is made, so
                // the timer stops here only if the cabinet already reports online; success replies
                // are handled in OnStateEvent.
                scheduler.schedule(TimeSpan.FromSeconds(5), () =>
                {
                    if (Cabinet.model.isInvalidSessionToken)
                    {
                        Cabinet.network.activate();
                    }
                    else
                    {
                        Cabinet.network.keepalive();
                    }
                    if (!Cabinet.status.Offline)
                    {
                        _timer.Stop();
                    }
                }, false);
            }
            else if (isInDropMode())
            {
                // service operator was in drop, returns to drop state
                scheduler.schedule(TimeSpan.FromSeconds(0.3f), () => { Cabinet.FSM.Go(CabinetState.DROP); }, false);
            }
            else if (disableReason.originalState == CabinetState.OPERATOR)
            {
                Cabinet.FSM.Go(CabinetState.OPERATOR);
            }
            else if (disableReason.type == CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR || disableReason.type == CabinetDisableReasonType.INVALID_VERSION)
            {
                // This is the only branch here that passes true as the last scheduler argument.
                scheduler.schedule(TimeSpan.FromSeconds(10), () =>
                {
                    tryToReenableCabinet();
                }, true);
            }
            else if (disableReason.type == CabinetDisableReasonType.PIX_SYNC_ERROR)
            {
                // PIX sync errors retry activation after 5 seconds, like the earlier PIX
                // connection branch.
                scheduler.schedule(TimeSpan.FromSeconds(5), () => { Cabinet.FSM.Go(CabinetState.ACTIVATION); }, false);
            }
            else if (disableReason.originalState == CabinetState.ACTIVATION || disableReason.originalState == CabinetState.ENROLLMENT)
            {
                // wait for the error to be on screen and then try again to activate the cabinet
                scheduler.schedule(TimeSpan.FromSeconds(10), () => { Cabinet.FSM.Go(disableReason.originalState); }, false);
            }
            else if (disableReason.originalState == CabinetState.DROP)
            {
                // A disable that happened during a drop retries after 5 seconds instead of 10.
                scheduler.schedule(TimeSpan.FromSeconds(5), () =>
                {
                    tryToReenableCabinet();
                }, false);
            }
            else
            {
                scheduler.schedule(TimeSpan.FromSeconds(10), () =>
                {
                    tryToReenableCabinet();
                }, false);
            };
        }

        /// <summary>
        /// True only when all three hold: the session token is invalid, no session is active, and a
        /// jackpot ticket print is still pending.
        /// </summary>
        private bool hasJackpotPending()
        {
            return Cabinet.model.isInvalidSessionToken && !Cabinet.status.session_active && Cabinet.model.pendingJackpotTicketPrint.Value;
        }

        private void OnGameEvent(GameEvent gameEvent)
        {
            // Common handling runs first for every game event, before the cases below.
            handleCommonGameEvents(gameEvent);

            switch (gameEvent.EventType)
            {
                case GameEventType.CABINET_PERFORM_CASHOUT:
                    // Offline or printer problems route the cashout to CASHOUT_OFFLINE instead of
                    // CASHOUT.
                    if (Cabinet.status.Offline || Cabinet.status.HasPrinterIssues)
                        Cabinet.FSM.Go(CabinetState.CASHOUT_OFFLINE);
                    else
                        Cabinet.FSM.Go(CabinetState.CASHOUT);
                    break;
                case GameEventType.GAME_CABINET_TILTS_STATUS:
                    GameTiltStatusSender.instance.sendTiltStatus();
                    // Stores a clone of the current tilts in the shared reason, so later tilt
                    // changes do not alter it.
                    Cabinet.status.currentDisabledReason.currentTiltStatus = Cabinet.status.tilts.clone();
                    // A re-enable is attempted only while online; offline recovery is left to the
                    // timer and the scheduled keepalive.
                    if (!Cabinet.status.Offline)
                    {
                        this.tryToReenableCabinet();
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the active-session flag and the session token before going to ACTIVATION.
        /// </summary>
        private void reactivate()
        {
            Cabinet.status.session_active = false;
            Cabinet.model.session_token = null;
            Cabinet.FSM.Go(CabinetState.ACTIVATION);
        }

        /// <summary>
        /// Chooses the next state in priority order: operator origin, then drop mode, then no
        /// tilts. Expects currentDisabledReason to be non-null, since the first check reads it
        /// directly. With tilts still present, the cabinet stays disabled and sends a TILT_ERROR
        /// reason.
        /// </summary>
        void tryToReenableCabinet()
        {
            if (Cabinet.status.currentDisabledReason.originalState == CabinetState.OPERATOR)
            {
                Cabinet.status.currentDisabledReason = null;
                Cabinet.FSM.Go(CabinetState.OPERATOR);
            }
            else if (isInDropMode())
            {
                // we were in drop when we got disabled
                // we cannot restore a lost state, restart from scratch
                Cabinet.status.currentDisabledReason = null;
                Cabinet.FSM.Go(CabinetState.DROP);
            }
            else if (!Cabinet.status.tilts.hasTilts)
            {
                // The old reason is kept before being cleared so its originalState can still be
                // checked below.
                CabinetDisableReason previousReason = Cabinet.status.currentDisabledReason;
                Cabinet.status.currentDisabledReason = null;
                // Activation is redone if the token is invalid, if full activation never
                // succeeded, or if the disable came from ACTIVATION. Only then are the pending
                // ticket check and PREPARE_TO_ENABLE considered.
                if (Cabinet.model.isInvalidSessionToken || !Cabinet.model.completeActivationSucceeded || previousReason?.originalState == CabinetState.ACTIVATION)
                {
                    Cabinet.FSM.Go(CabinetState.ACTIVATION);
                }
                else if (PrinterHelper.checkAndUpdatePendingTicket())
                {
                    Cabinet.FSM.Go(CabinetState.PENDING_TICKET_CONFIRMATION);
                }
                else
                {
                    Cabinet.FSM.Go(CabinetState.PREPARE_TO_ENABLE);
                }
            }
            else
            {
                // The stored reason itself is changed to TILT_ERROR, so later clones and
                // dispatches start from that type.
                Cabinet.status.currentDisabledReason.type = CabinetDisableReasonType.TILT_ERROR;
                this.dispatchDisabledReasonUpdated();
            }
        }

        /// <summary>
        /// Sends a clone of the stored reason whose type is replaced by the first condition that
        /// matches: offline, then tilts, then location closed, then terminal disabled. If none
        /// match, the stored type is kept. Unenrolled devices are skipped.
        /// </summary>
        private void dispatchDisabledReasonUpdated()
        {
            if (Cabinet.status.currentDisabledReason.message == "Device is not enrolled")
                return;

            CabinetDisableReason reason = Cabinet.status.currentDisabledReason.clone();
            if (!Cabinet.status.online)
            {
                reason.type = CabinetDisableReasonType.OFFLINE_ERROR;
            }
            else if (Cabinet.status.tilts.hasTilts)
            {
                reason.type = CabinetDisableReasonType.TILT_ERROR;
            }
            else if (Cabinet.model.siteStatusInitialized() && !Cabinet.model.siteStatus.siteStatus.locationOpen)
            {
                reason.type = CabinetDisableReasonType.LOCATION_NOT_OPEN_ERROR;
            }
            else if (!Cabinet.status.terminalEnabled)
            {
                reason.type = CabinetDisableReasonType.TERMINAL_DISABLED;
            }

            Cabinet.gameEvents.dispatch(GameEventType.GAME_CABINET_DISABLED, reason);
        }

        public override void OnStateEvent(CabinetStateEvent stateEvent)
        {
            // Common state and network-error handling runs for every event before the specific
            // cases.
            handleCommonStateEvents(stateEvent);
            handleCommonNetworkErrors(stateEvent);

            switch (stateEvent.EventType)
            {
                case CabinetStateEventType.ACTIVATE_SUCCEEDED:
                case CabinetStateEventType.KEEPALIVE_SUCCEEDED:
                    // Polling restarts with the fresh session token before the re-enable attempt.
                    Cabinet.networkPoll.StartPolling("session_token", Cabinet.model.session_token);
                    tryToReenableCabinet();
                    break;
                case CabinetStateEventType.ACTIVATE_FAILED:
                case CabinetStateEventType.KEEPALIVE_FAILED:
                    Response response = (Response)stateEvent.Data;
                    // An OFFLINE failure repeats the same call 5 seconds later and returns, so the
                    // drop-start check at the end is skipped for this event. Other failures
                    // disable the cabinet with the server's message.
                    if (response.message == CabinetErrorReason.OFFLINE)
                    {
                        scheduler.schedule(TimeSpan.FromSeconds(5), () =>
                        {
                            // The captured stateEvent decides which call to repeat: activate for
                            // ACTIVATE_FAILED and keepalive otherwise.
                            if (stateEvent.EventType == CabinetStateEventType.ACTIVATE_FAILED)
                            {
                                Cabinet.network.activate();
                            }
                            else
                            {
                                Cabinet.network.keepalive();
                            }
                        }, false);
                        return;
                    }
                    else
                    {
                        this.disableCabinetWithReasonByMessage(response);
                    }
                    break;
                case CabinetStateEventType.INTERNET_CONNECTIVITY_CHANGED:
                    bool connected = (bool)stateEvent.Data;
                    // The poller's connected flag is updated before either path runs.
                    Cabinet.networkPoll.Connected = connected;
                    if (connected)
                    {
                        tryToReenableCabinet();
                    }
                    else
                    {
                        disableCabinet(CabinetDisableReasonType.OFFLINE_ERROR, "LOST CONNECTION");
                    }
                    break;
                case CabinetStateEventType.TERMINAL_DISABLE_NOTIFICATION:
                    TerminalDisableNotification notification = (TerminalDisableNotification)stateEvent.Data;
                    // The server sends enabled as an integer; only 1 counts as enabled.
                    Cabinet.status.terminalEnabled = notification.enabled == 1;
                    if (Cabinet.status.terminalEnabled)
                    {
                        this.tryToReenableCabinet();
                    }
                    break;
                case CabinetStateEventType.GENERIC_NOTIFICATION:
                    GenericNotification genericNotification = (GenericNotification)stateEvent.Data;
                    if (genericNotification.nameEnum == GenericNotificationType.SITE_OPEN)
                    {
                        // site open status will come from polling
                        if (Cabinet.model.siteStatus != null)
                        {
                            // The local site status is marked open if it exists, so the re-enable
                            // attempt below sees the site as open.
                            Cabinet.model.siteStatus.siteStatus.open = 1;
                        }
                        tryToReenableCabinet();
                    }
                    else if (genericNotification.nameEnum == GenericNotificationType.SITE_CLOSED)
                    {
                        // A closed site keeps the cabinet disabled; only the sent reason is
                        // refreshed.
                        dispatchDisabledReasonUpdated();
                    }
                    break;
                case CabinetStateEventType.POLL_NETWORK_FAILED:
                    break;
            }

            // Checked for every event that reaches this point, so a drop start interrupts the
            // disabled state whatever the event type.
            if (isStartDropNotification(stateEvent))
            {
                handleDropImmediately(stateEvent);
            }
        }

        private void IoEvents(IOEvent ioEvent)
        {
            handleCommonIOEvents(ioEvent);
            // Besides common IO handling, only bill-acceptor cash-in exits are handled in this
            // state.
            handleBillAcceptorCashinExit(ioEvent);
        }

        /// <summary>
        /// Stops the status checker started on entry and removes both callbacks. The timer is not
        /// stopped here; it stops itself on its next tick once online.
        /// </summary>
        public override void OnStateExit()
        {
            Cabinet.status.stopChecker();
            Cabinet.ioEvents.unregisterCallback(IoEvents);
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
        }
    }
}
