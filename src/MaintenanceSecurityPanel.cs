/*
 * Operator maintenance panel for these tasks: enrollment and unenrollment, ticket reprints and
 * test prints, printer and bill acceptor resets, profile switching, a timed serial capture, debug
 * log upload, and a full bundle download. Activate registers IO and game event callbacks and
 * resets the buttons; OnDisable unregisters the callbacks. Most button handlers disable the
 * clicked button, show progress on its label, and then restore the label through an EnableButton
 * coroutine run on GameTerminal. Background tasks send their UI updates through
 * UnityMainThreadDispatcher. The performingUnenroll flag blocks exit from the operator menu while
 * an unenroll is running.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.network;
using com.telbeno.common.bundles;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.ticketprinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class MaintenanceSecurityPanel : OperatorPanel
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(MaintenanceSecurityPanel));

    [SerializeField]
    private VerticalLayoutGroup vert;
    [SerializeField]
    private WarningScreen warningScreen;

    [Header("Enrollment Panels")]
    [SerializeField]
    private Button enrollButton;
    [SerializeField]
    private Button unenrollButton;
    [SerializeField]
    private Button pixInstallButton;
    [SerializeField]
    private OperatorMenuScreen operatorMenuScreen;

    [SerializeField]
    private Button printDropTicketButton;
    [SerializeField]
    private Button printLastTicketButton;
    [SerializeField]
    private Button printTestTicketButton;
    [SerializeField]
    private Button resetPrinterButton;
    [SerializeField]
    private Button resetBillAcceptorButton;
    [SerializeField]
    private Dropdown profileDropdown;
    [SerializeField]
    private Button serialLogToggle;
    [SerializeField]
    private Button uploadLogButton;
    [SerializeField]
    private Button downloadAllBundlesButton;

    /// <summary>
    /// Holds the label of the last print button clicked; OnIOEvent writes print results into it.
    /// </summary>
    private Text printStatus;

    /// <summary>
    /// Returned by checkRunningOperationThatBlocksOperatorMenuExit, so the menu cannot be left
    /// while this is true.
    /// </summary>
    private bool performingUnenroll = false;
    /// <summary>
    /// While true, Activate leaves the upload button's label and state as they are, so upload
    /// progress stays visible.
    /// </summary>
    private bool performingUpload = false;

    /// <summary>
    /// Static, so the capture start time is shared by every instance of this panel.
    /// </summary>
    private static DateTime captureStart;
    private int capturetime = 60; //seconds
    /// <summary>
    /// Guards against starting a second countdown task while one is already running.
    /// </summary>
    private bool runningUpdater = false;

    /// <summary>
    /// Capture state lives in this logger; the countdown loop polls its IsCapturing property.
    /// </summary>
    private SerialCaptureLogger captureLogger = new SerialCaptureLogger();

    private void OnEnable()
    {
        BundlesDownloader downloader = GameTerminal.Instance.gameObject.GetComponentInChildren<BundlesDownloader>();

        // Disables the download button while bundles are downloading; the DOWNLOAD_FINISHED game
        // event enables it again.
        downloadAllBundlesButton.interactable = !downloader.IsDownloadingBundles();
    }

    public void OnSendDebugLogsClick(Button btn)
    {
        performingUpload = true;
        OperatorMenuScreen.playBtnSound();
        logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "Starting log upload process...");

        //set model flag
        Cabinet.model.isSendingLogs = true;

        //hide button
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        // The original label is saved so it can be put back after the upload ends.
        string initialLabel = btntxt.text;

        //send logs
        CabinetHelpers.sendDebugLogs((UploadLogProgress progress) =>
        {
            // The callback runs once per progress report. On an error, the button shows the error
            // text. The button is restored only when the error happens in the CLEANING phase;
            // otherwise it stays disabled until a later Activate, which resets it because
            // performingUpload is now false.
            if (progress.Error != null)
            {
                logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "Log Upload process FAILED.");
                btntxt.text = progress.Error.ToUpper();
                if (progress.phase == UploadLogProgress.UploadLogPhase.CLEANING)
                    enableSendBugLogsButton(btn, btntxt, initialLabel);
                performingUpload = false;
            }
            else
            {
                // A percentage is added only during the UPLOADING or CLEANING phase and only when
                // a report exists; for example, "UPLOADING 40%".
                bool hasProgress = (progress.phase == UploadLogProgress.UploadLogPhase.UPLOADING || progress.phase == UploadLogProgress.UploadLogPhase.CLEANING) && progress.ProgressReport != null;
                if (progress.ProgressMessage != null)
                {
                    btntxt.text = progress.ProgressMessage.ToUpper() + " " + (hasProgress ? progress.ProgressReport.progress + "%" : "");
                    Debug.LogWarning(progress.ProgressMessage.ToUpper());
                }
                if (progress.ProgressReport != null && progress.ProgressMessage != null)
                {
                    btntxt.text = progress.ProgressMessage.ToUpper() + " " + (hasProgress ? progress.ProgressReport.progress + "%" : "");
                    Debug.LogWarning(progress.ProgressMessage.ToUpper() + " " + (hasProgress ? progress.ProgressReport.progress + "%" : ""));
                }
                // On success, the label reads "UPLOAD FINISHED" and the button is restored after
                // the delay.
                if (progress.Finished)
                {
                    logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "Log Upload process SUCCEEDED.");
                    btntxt.text = "UPLOAD FINISHED";
                    enableSendBugLogsButton(btn, btntxt, initialLabel);
                    performingUpload = false;
                }
            }
        });
    }

    private void enableSendBugLogsButton(Button btn, Text buttonText, string label)
    {
        // The coroutine is started on GameTerminal because a coroutine cannot be started on an
        // inactive GameObject. If this panel is hidden, the label, the button and the
        // isSendingLogs flag are reset at once instead.
        if (this.gameObject.activeInHierarchy)
        {
            GameTerminal.Instance.StartCoroutine(EnableButton(btn, label, 5f));
        }
        else
        {
            Cabinet.model.isSendingLogs = false;
            buttonText.text = label;
            btn.interactable = true;
        }
    }


    public override void Activate()
    {
        base.Activate();
        // Pairs with the unregister calls in OnDisable, so the callbacks are active only while the
        // panel is enabled.
        Cabinet.ioEvents.registerCallback(OnIOEvent);
        Cabinet.gameEvents.registerCallback(OnGameEvent);
        // Exactly one of the enroll and unenroll buttons is shown, depending on the current
        // enrollment state.
        enrollButton.gameObject.SetActive(!Cabinet.model.enrolled.Value);
        unenrollButton.gameObject.SetActive(Cabinet.model.enrolled.Value);
        // PIX install is offered only when PIX is not installed and no forced install is already
        // pending.
        pixInstallButton.interactable = !Cabinet.model.IsPixInstalled && !Cabinet.model.pixForceInstall.Value;

        // Each reprint button is usable only when the model holds a stored ticket to reprint.
        printDropTicketButton.interactable = Cabinet.model.lastDropTicketPrinted.Value != null;
        printLastTicketButton.interactable = Cabinet.model.lastTicketPrinted.Value != null;
        printTestTicketButton.interactable = true;
        resetBillAcceptorButton.interactable = true;
        resetPrinterButton.interactable = true;

        // The labels are reset here because earlier handlers may have left status text on them.
        printDropTicketButton.GetComponentInChildren<Text>().text = "PRINT LAST DROP TICKET";
        printLastTicketButton.GetComponentInChildren<Text>().text = "PRINT LAST PLAY TICKET";
        printTestTicketButton.GetComponentInChildren<Text>().text = "PRINT TEST TICKET";
        resetBillAcceptorButton.GetComponentInChildren<Text>().text = "RESET BILL ACCEPTOR";
        resetPrinterButton.GetComponentInChildren<Text>().text = "RESET PRINTER";

        // Disables the serial log button's component when hardware is not initialized, so it
        // cannot be clicked.
        serialLogToggle.enabled = Cabinet.HAL.isHardwareInitialized;

        // Resumes the countdown label if a capture is still running from an earlier visit.
        runSerialButtonUpdater();

        UpdateProfileDropdown();

        // Recomputes the vertical layout after buttons have been shown or hidden.
        vert.CalculateLayoutInputVertical();

        if (!performingUpload)
        {
            uploadLogButton.GetComponentInChildren<Text>().text = "SEND DEBUG LOGS";
            uploadLogButton.interactable = true;
        }
    }

    private void OnGameEvent(GameEvent gameEvent)
    {
        if (gameEvent.EventType == GameEventType.DOWNLOAD_FINISHED)
        {
            downloadAllBundlesButton.interactable = true;
        }
    }

    private void UpdateProfileDropdown()
    {
        profileDropdown.options.Clear();

        string[] profiles = CabinetUtils.listProfiles();
        int current = 0;
        for (int i = 0; i < profiles.Length; i++)
        {
            // The dropdown selects the entry that matches the model's profile, or entry 0 if none
            // matches; for example, profiles ["a","b"] with current "b" select 1.
            if (profiles[i] == Cabinet.model.profile.Value)
            {
                current = i;
            }
            profileDropdown.options.Add(new Dropdown.OptionData(profiles[i]));
        }

        // Sets the selection without firing onValueChanged, so refreshing the list does not count
        // as a user choice.
        profileDropdown.SetValueWithoutNotify(current);
    }

    private void OnDisable()
    {
        Cabinet.ioEvents.unregisterCallback(OnIOEvent);
        Cabinet.gameEvents.unregisterCallback(OnGameEvent);
    }

    private void OnIOEvent(IOEvent obj)
    {
        switch (obj.EventType)
        {
            // Only print finish and print error events change the label; other IO events are
            // ignored.
            case IOEventType.PRINT_FINISH:
                printStatus.text = "TICKET PRINTED";
                break;
            case IOEventType.PRINT_ERROR:
                printStatus.text = "ERROR ON PRINTING";
                break;
        }
    }

    public void OnReprintLastTicketClick(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        // The later PRINT_FINISH or PRINT_ERROR event overwrites "PRINTING" on this button's
        // label.
        printStatus = btntxt;
        string initialLabel = btntxt.text;

        //PERFORM PRINT
        TicketPrinterStatus status = Cabinet.HAL.ticketprinter.status();
        // When the printer cannot print, its status is shown on the label and nothing is printed;
        // the button still comes back after 5 seconds.
        if (status.CanPrint)
        {
            //UPDATE REPRINT TIMESTAMP
            var reprintInfo = Cabinet.model.lastTicketPrinted.Value;
            // The stored ticket gets a reprint timestamp and is assigned back through Value before
            // printLastTicket is called.
            reprintInfo.reprintTimestamp = com.telbeno.common.clock.GlobalClock.Now();
            Cabinet.model.lastTicketPrinted.Value = reprintInfo;
            //REPRINT TICKET
            PrinterHelper.printLastTicket(true);
            // The label shows "PRINTING" right after printLastTicket(true) is called.
            btntxt.text = "PRINTING";
        }
        else
        {
            btntxt.text = "PRINTER IS " + status.ToString();
        }

        GameTerminal.Instance.StartCoroutine(EnableButton(btn, initialLabel, 5f));
    }

    public void OnReprintDropTicketClick(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        printStatus = btntxt;
        string initialLabel = btntxt.text;

        TicketPrinterStatus status = Cabinet.HAL.ticketprinter.status();
        if (status.CanPrint)
        {
            // Prints the stored drop ticket directly through the printer with default options; no
            // timestamp is added.
            Cabinet.HAL.ticketprinter.printReceipt(new TicketPrinterOptions(), Cabinet.model.lastDropTicketPrinted.Value);
            btntxt.text = "PRINTING";
        }
        else
        {
            btntxt.text = "PRINTER IS " + status.ToString();
        }

        GameTerminal.Instance.StartCoroutine(EnableButton(btn, initialLabel, 5f));
    }

    public void OnResetBillAcceptor(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        string initialLabel = btntxt.text;

        CabinetHelpers.resetBillAcceptor();
        LogHelper.saveBillValidatorAuditLog("BILL ACCEPTOR OPERATOR RESET");
        // The success text is shown as soon as the reset and audit log calls return; no result is
        // checked here.
        btntxt.text = "BILL ACCEPTOR RESET SUCCESSFUL";

        GameTerminal.Instance.StartCoroutine(EnableButton(btn, initialLabel, 5f));
    }

    public void OnResetTicketPrinter(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        string initialLabel = btntxt.text;

        CabinetHelpers.resetPrinter();
        LogHelper.savePrinterLog("PRINTER OPERATOR RESET");
        // As with the bill acceptor, success is shown once the reset and log calls return.
        btntxt.text = "PRINTER RESET SUCCESSFUL";

        GameTerminal.Instance.StartCoroutine(EnableButton(btn, initialLabel, 5f));
    }

    public void OnPrintTestTicket(Button btn)
    {
        OperatorMenuScreen.playBtnSound();
        btn.interactable = false;
        Text btntxt = btn.GetComponentInChildren<Text>();
        string initialLabel = btntxt.text;
        // Because printStatus points at this label, a later print event can replace the
        // "SUCCESSFUL" text.
        printStatus = btntxt;

        //PERFORM PRINTER TICKET TEST
        Cabinet.HAL.ticketprinter.printTest(new TicketPrinterOptions());
        LogHelper.savePrinterLog("PRINTER OPERATOR TEST TICKET");
        btntxt.text = "PRINTER TICKET TEST SUCCESSFUL";

        GameTerminal.Instance.StartCoroutine(EnableButton(btn, initialLabel, 5f));
    }

    public void OnUnenrollClick()
    {
        OperatorMenuScreen.playBtnSound();
        warningScreen.ActivateWarning("Executing unenroll, please wait");
        performingUnenroll = true;

        // The network call runs on a pool thread, so Unity objects are touched only inside Enqueue
        // callbacks.
        Task.Run(() => {

            try
            {
                // The request carries the serial, the alias, the hardware status and the meters
                // with the OPERATOR reason.
                EnrollmentData data = new EnrollmentData();
                data.serial_number = Cabinet.model.serial_number.Value;
                data.alias = Cabinet.model.alias.Value;

                data.status = new CabinetStatusAnswer();
                data.status.fillData(Cabinet.HAL, true);

                data.meters = new CabinetMeterAnswer();
                data.meters.reason = NDConst.MeterReason.OPERATOR.ToString();
                data.meters.fillMeters(Cabinet.ramManager.Meters);

                NetworkRoute route = Cabinet.network.networkManager.getRouteFor(CabinetNetwork.UNENROLL_ROUTE, data);
                string url = Cabinet.network.networkManager.getUrlFor(CabinetNetwork.SERVER_ENDPOINT, route);

                // Sends the POST and blocks this pool thread until the request ends.
                NetworkRequestState state = StableNetworkManager.instance.httpPostJson(url, data.asJson(), 10000).callAndWaitForEnd();

                if (state.result.isAllOK)
                {
                    ResponseWithAnswer<EnrollAnswer> response = state.result.deserialize<ResponseWithAnswer<EnrollAnswer>>();
                    if (response.resultStatus == Status.ok)
                    {
                        // Unenroll data is cleared before the UI work, so the buttons below read
                        // the updated enrolled value.
                        CabinetHelpers.clearUnenrollData();
                        UnityMainThreadDispatcher.Instance().Enqueue(() =>
                        {
                            if (GameTerminal.Instance.screenController.disabledScreen.isActiveAndEnabled)
                            {
                                GameTerminal.Instance.screenController.disabledScreen.Disable();
                            }
                            enrollButton.gameObject.SetActive(Cabinet.model.enrolled.Value);
                            unenrollButton.gameObject.SetActive(!Cabinet.model.enrolled.Value);
                            logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "DISPLAYING UNENROLL SUCCEEDED WARNING");
                            // performingUnenroll is cleared only after the warning is dismissed
                            // and the follow-up events are dispatched, so menu exit stays blocked
                            // until then.
                            warningScreen.DeactivateWarning("Unenroll succeeded", 2, () =>
                            {
                                Cabinet.model.executeEnrollment = true;
                                Cabinet.gameModel.lobbyRequested = true;
                                Cabinet.gameEvents.dispatch(GameEventType.FINISH_GAMEPLAY);
                                performingUnenroll = false;
                            });
                        });
                    }
                    else
                    {
                        UnityMainThreadDispatcher.Instance().Enqueue(() =>
                        {
                            // The server answered but did not report ok.
                            warningScreen.DeactivateWarning("Unenroll failed", 2);
                        });
                        performingUnenroll = false;
                    }
                }
                else
                {
                    UnityMainThreadDispatcher.Instance().Enqueue(() => {
                        // A failed request shows a manual warning instead of one that closes on a
                        // timer.
                        warningScreen.ActivateManualWarning("Unable to finish operation. Check connection.");
                    });
                    performingUnenroll = false;
                }

            }
            catch (Exception e)
            {
                // Any exception during the build, send or parse is logged and reported as a failed
                // unenroll.
                logger.EXCEPTION(LogCategory.NETWORK, e);
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    warningScreen.DeactivateWarning("Unenroll failed", 3);
                });
                performingUnenroll = false;
            }
        });
    }

    public void OnEnrollClick()
    {
        // Leaves through exitAction with true before the enrollment screen is opened.
        exitAction?.Invoke(true);

        Cabinet.gameEvents.dispatch(GameEventType.OPERATOR_OPEN_ENROLLMENT);

        // The coroutine runs on GameTerminal, so it continues after this panel closes and opens
        // the enrollment screen 1 second later.
        GameTerminal.Instance.StartCoroutine(DelayedOpenEnrollWindow());
    }

    public void OnPixInstallClick()
    {
        // Setting this flag also keeps the PIX install button disabled on later activations.
        Cabinet.model.pixForceInstall.Value = true;
        operatorMenuScreen.OnLogoutClick();
    }
    
    public void OnDownloadAllBundlesClick()
    {
        // Registering operator download mode.
        com.telbeno.cabinet.gamefsm.GamePrepareBundlesBehavior.CurrentDownloadMode = com.telbeno.cabinet.gamefsm.GamePrepareBundlesBehavior.DownloadMode.OPERATOR;

        // The OPERATOR download mode is set before the transition so the prepare-bundles state
        // reads it.
        Cabinet.gameFSM.transition(com.telbeno.cabinet.fsm.GameState.GAME_PREPARE_BUNDLES);

        operatorMenuScreen.Disable();

        Cabinet.gameEvents.dispatch(GameEventType.GAME_PREPARE_BUNDLES, true);
    }

    public void OnSerialLogToogle()
    {
        // Stopping the capture ends the countdown loop at its next check, within about a second.
        if (this.captureLogger.IsCapturing)
        {
            this.captureLogger.Stop();
        }
        else
        {
            // The start time is recorded before the countdown begins because the countdown
            // measures from it.
            captureStart = DateTime.Now;
            this.captureLogger.Start();
            runSerialButtonUpdater();
        }
    }

    public void runSerialButtonUpdater()
    {
        if (!this.runningUpdater)
        {
            this.runningUpdater = true;
            Task.Run(() =>
            {
                while (this.captureLogger.IsCapturing)
                {
                    // Whole seconds since the capture started. With elapsed 45, the label reads
                    // "DISABLE SERIAL LOG (15)".
                    int elapsed = (int)(DateTime.Now - captureStart).TotalSeconds;

                    UnityMainThreadDispatcher.Instance().Enqueue(() =>
                    {
                        serialLogToggle.GetComponentInChildren<Text>().text = String.Format("DISABLE SERIAL LOG ({0})", capturetime - elapsed);
                    });

                    // The loop ends after 60 seconds, or earlier if the capture is stopped from
                    // the button.
                    if (elapsed >= capturetime)
                        break;
                    Thread.Sleep(1000);
                }

                // Stop is called on both exit paths, so a timed-out capture stops and the label is
                // reset.
                this.captureLogger.Stop();

                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    serialLogToggle.GetComponentInChildren<Text>().text = String.Format("ENABLE SERIAL LOG");
                });

                this.runningUpdater = false;
            });
        }
    }

    public void OnChangeProfileClick()
    {
        warningScreen.ActivateWarning("Changing profile");

        // Saves the chosen profile name, then quits the application 2 seconds later so the profile
        // is loaded on restart.
        Cabinet.model.profile.Value = profileDropdown.options[profileDropdown.value].text;

        Task.Run(() =>
        {
            System.Threading.Thread.Sleep(2000);
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                warningScreen.DeactivateWarning("Restarting GameTerminal", 4f);
            });
            Application.Quit();
        });
    }

    public IEnumerator DelayedOpenEnrollWindow()
    {
        yield return new WaitForSeconds(1);
        GameTerminal.Instance.screenController.enrollmentScreen.Activate();
        GameTerminal.Instance.screenController.enrollmentScreen.EnableEnrollPanel();
    }

    IEnumerator EnableButton(Button btn, string text, float delay)
    {
        // Waits the given delay, then restores the button's label and makes it clickable again. It
        // also clears isSendingLogs every time it runs, for any button.
        yield return _Core._Scripts.Utility.YieldInstructionUtility.RequestWaitForSeconds(delay, true, true);
        Cabinet.model.isSendingLogs = false;
        btn.GetComponentInChildren<Text>().text = text;
        btn.interactable = true;
    }

    public override bool checkRunningOperationThatBlocksOperatorMenuExit()
    {
        return performingUnenroll;
    }

    public override void handleExitFromOperatorMenu()
    {
        // Clears the flag when the operator menu is exited, so a later unenroll check starts from
        // false.
        this.performingUnenroll = false;
    }
}
