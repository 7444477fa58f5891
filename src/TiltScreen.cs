/*
 * Maps cabinet tilt status onto door, printer and bill acceptor notifications, shows a separate
 * bottom strip for open doors, and raises short alerts for vouchers, insufficient funds and
 * generic messages. UpdateTilts applies a TiltStatus snapshot, updates the bottom strip and then
 * raises OnTiltsUpdated. The strip mirrors the door flags, or, when
 * persistDoorCloseTiltNotification is set, only turns on until OnNextPlay clears it. Timed alerts
 * run as coroutines whose handles are kept, so a new call stops the old one. The query methods
 * read each notification's GameObject state.
 */
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using _Core._Scripts.Utility;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TiltScreen : GameTerminalScreen<TiltScreen>
{

    [Header("Notification References")]
    public TiltNotification openDoorBelly;
    public TiltNotification openDoorCashbox;
    public TiltNotification openDoorLogic;
    public TiltNotification openDoorMain;

    public TiltNotification printerError;
    public TiltNotification printerPaperJam;
    public TiltNotification printerPaperOut;
    public TiltNotification printerPaperLow;
    public TiltNotification printerNotReady;
    public TiltNotification printerSearching;

    public TiltNotification billAcceptorError;
    public TiltNotification billAcceptorJam;
    public TiltNotification billAcceptorStackerFull;
    public TiltNotification billAcceptorStackerOpen;
    public TiltNotification billStackedNotConfirmedInServer;

    public TiltNotification voucherPrinted;

    public TiltNotification genericAlert;

    [Header("Bottom Notification References")]
    public TiltNotification insufficientFunds;

    public GameObject bottomHorizontalHolder;
    public TiltNotification bottomCaption;
    public TiltNotification bottomBelly;
    public TiltNotification bottomCashbox;
    public TiltNotification bottomLogic;
    public TiltNotification bottomMain;

    /// <summary>
    /// Raised at the end of UpdateTilts, once every notification and the bottom strip reflect the
    /// new status.
    /// </summary>
    public event System.Action OnTiltsUpdated;

    public void UpdateTilts(TiltStatus data)
    {
        openDoorBelly.Activate(data.openDoorBelly);
        openDoorCashbox.Activate(data.openDoorCashbox);
        openDoorLogic.Activate(data.openDoorLogic);
        openDoorMain.Activate(data.openDoorMain);

        if (data.printerError)
        {
            // The text is refreshed only while the error is set; otherwise the notification is
            // simply hidden with its old text.
            printerError.SetText("PRINTER ERROR");
        }
        printerError.Activate(data.printerError);

        printerPaperJam.Activate(data.printerPaperJam);
        printerPaperOut.Activate(data.printerPaperOut);
        printerSearching.Activate(data.printerSearching);
        printerNotReady.Activate(data.printerNotReady);
        billAcceptorError.Activate(data.billAcceptorError);
        billAcceptorJam.Activate(data.billAcceptorJam);
        // This reference may be left unassigned, and then its flag is ignored.
        billStackedNotConfirmedInServer?.Activate(data.billStackedNotConfirmedInServer);
        billAcceptorStackerFull.Activate(data.billAcceptorStackerFull);
        billAcceptorStackerOpen.Activate(data.billAcceptorStackerOpen);

        UpdateBottomDoorTilt(data);

        OnTiltsUpdated?.Invoke();
    }

    public void UpdateBottomDoorTilt(TiltStatus data)
    {
        // Read once, so the activation and hiding branches below use the same setting.
        var persistDoorNotification = Cabinet.model.persistDoorCloseTiltNotification.Value;

        if (persistDoorNotification)
        {
            // In persist mode, closing a door does not hide its notification; only
            // CloseBottomDoorTilts does.
            if (data.openDoorBelly) bottomBelly.Activate(true);
            if (data.openDoorCashbox) bottomCashbox.Activate(true);
            if (data.openDoorLogic) bottomLogic.Activate(true);
            if (data.openDoorMain) bottomMain.Activate(true);
        }
        else
        {
            bottomBelly.Activate(data.openDoorBelly);
            bottomCashbox.Activate(data.openDoorCashbox);
            bottomLogic.Activate(data.openDoorLogic);
            bottomMain.Activate(data.openDoorMain);
        }

        // Checks the notifications rather than data, so in persist mode doors closed earlier still
        // keep the strip visible.
        if (bottomBelly.isActive || bottomCashbox.isActive || bottomLogic.isActive || bottomMain.isActive)
        {
            ActivateOverlay();
            bottomHorizontalHolder.SetActive(true);
            bottomCaption.Activate(true);
        }
        else if (!persistDoorNotification) //If doors are open or it is in persisting mode, then, it is supposed to stay open
        {
            bottomHorizontalHolder.SetActive(false);
            bottomCaption.Activate(false);
        }
    }

    private void CloseBottomDoorTilts()
    {
        bottomHorizontalHolder.SetActive(false);
        bottomCaption.Activate(false);

        bottomBelly.Activate(false);
        bottomCashbox.Activate(false);
        bottomLogic.Activate(false);
        bottomMain.Activate(false);
    }
    
    /// <summary>
    /// Schedules the voucher notification to hide and hides the whole bottom door strip, whatever
    /// the persist setting.
    /// </summary>
    public void OnNextPlay()
    {
        DeactivateVoucherTopNotification();
        CloseBottomDoorTilts();
    }

    public void DeactivateVoucherTopNotification(TicketInfo ticket = null)
    {
        // The voucher notification hides two seconds later rather than at once.
        InvokeAlternatives.Invoke(this, 2f, () => { voucherPrinted.Activate(false); });
    }
    
    public void VoucherPrintedTilt(TicketInfo ticket)
    {
        var barcode = ticket.barcode.ToString();
        var amount = ticket.amountInCents;

        // Masks four characters of the barcode. With "1234567890", replaceIndex is 2 and
        // replaceEndIndex is 6, which gives "12xxxx7890". Barcodes shorter than 8 characters are
        // shown whole.
        if (barcode.Length >= 8)
        {
            var replaceIndex = barcode.Length - 8;
            var replaceEndIndex = barcode.Length - 4;

            barcode = barcode.Substring(0, replaceIndex) + "xxxx" + barcode.Substring(replaceEndIndex);
        }
        
        voucherPrinted.SetText($"VOUCHER IMPRESSO ({PulltabsUtility.FormatCash(amount, false)})\nCODIGO: {barcode}");
        
        ActivateOverlay();
        voucherPrinted.Activate(true);
    }
    
    Coroutine insufficientFundsRoutine;

    public void InsufficientFundsTilt()
    {
        ActivateOverlay();
        if (insufficientFundsRoutine != null)
        {
            StopCoroutine(insufficientFundsRoutine);
        }
        // The previous routine is stopped and a new 5-second one starts, so a repeated call
        // restarts the display time.
        insufficientFundsRoutine = TemporaryTilt(insufficientFunds, 5);
    }

    private Coroutine TemporaryTilt(TiltNotification tilt, float time)
    {
        return StartCoroutine(TemporaryTilt_Routine(tilt, time));
    }

    private IEnumerator TemporaryTilt_Routine(TiltNotification tilt, float time)
    {
        // Hiding for 0.1 seconds before showing means a repeated call turns the notification off
        // and on again instead of leaving it in place.
        tilt.Activate(false);
        yield return YieldInstructionUtility.RequestWaitForSeconds(0.1f, true);
        tilt.Activate(true);
        yield return YieldInstructionUtility.RequestWaitForSeconds(time, true);
        tilt.Activate(false);
    }

    Coroutine genericAlertRoutine;

    public void GenericAlertTilt(string message)
    {
        ActivateOverlay();
        if (genericAlertRoutine != null) { StopCoroutine(genericAlertRoutine); }
        // Messages are shown in upper case.
        genericAlert.SetText(message.ToUpper());
        genericAlertRoutine = TemporaryTilt(genericAlert, 5);
    }

    #region Logic
    /// <summary>
    /// Filled lazily by populateTilts, because a C# field initializer cannot refer to other
    /// instance fields such as these inspector references.
    /// </summary>
    private List<TiltNotification> disablingTilts = new List<TiltNotification>();

    public List<string> GetDisabledTiltReasons()
    {
        // Returns the texts of the active disabling tilts in list order: doors, then printer, then
        // bill acceptor.
        populateTilts();

        List<string> result = new List<string>();
        foreach (var tilt in disablingTilts)
        {
            if (tilt.isActive)
            {
                result.Add(tilt.GetTiltText());
            }
        }
        return result;
    }

    public bool HasActiveTilts()
    {
        populateTilts();
        
        for (int i = 0; i  < disablingTilts.Count; i++)
        {
            if (disablingTilts[i].isActive)
            {
                return true;
            }
        }

        return false;
    }

    private void populateTilts()
    {
        // Built once. Its 13 entries cover doors, printer and bill acceptor and leave out paper
        // low, unconfirmed bills, voucher, generic alert, insufficient funds and the bottom
        // notifications.
        if (disablingTilts.Count == 0)
        {
            disablingTilts = new List<TiltNotification> {
                openDoorBelly,
                openDoorCashbox,
                openDoorLogic,
                openDoorMain,
                printerError,
                printerPaperJam,
                printerPaperOut,
                printerNotReady,
                printerSearching,
                billAcceptorError,
                billAcceptorJam,
                billAcceptorStackerFull,
                billAcceptorStackerOpen
            };
        }
    }

    public bool hasDoorsOpen()
    {
        return openDoorBelly.isActive || openDoorCashbox.isActive || openDoorLogic.isActive || openDoorMain.isActive;
    }

    public bool hasPrinterTilt()
    {
        // printerPaperLow does not count as a printer tilt.
        return printerPaperJam.isActive || printerError.isActive || printerPaperOut.isActive || printerNotReady.isActive || printerSearching.isActive;
    }

    public bool hasBillAcceptorTilt()
    {
        return billAcceptorError.isActive || billAcceptorJam.isActive || billAcceptorStackerFull.isActive || billAcceptorStackerOpen.isActive;
    }
    #endregion
}
