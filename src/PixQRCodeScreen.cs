/*
 * Drives a Pix payment screen in one of two modes, chosen before activation: SetModePixIn stores
 * an amount and shows the cancel button, and SetModePixOut hides it. Activate enters the PIX
 * hardware context, draws a validator and sends the first network request. Each answer arrives
 * through the PixIn or PixOut Succeeded or Failed handler. The handler stops any pending
 * countdown, then either ends the flow or schedules the next request after
 * Cabinet.model.pixInInterval milliseconds. The flags receivedInitialResponse, finishedPix and
 * cancelRequested carry state between these handlers, and Disable resets them before sending the
 * cabinet back to the lobby state.
 */
using System.Collections;
using com.telbeno.cabinet;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;

public class PixQRCodeScreen : GameTerminalScreen<PixQRCodeScreen>
{
    [Header("QR CodeImage")]
    [SerializeField]
    QRCodeImage targetImage;

    [Header("Action buttons")]
    [SerializeField]
    Button cancelButton;

    /// <summary>
    /// Only SetModePixIn sets this and Disable clears it, so the mode has to be set again before
    /// each activation that should take the pix-in path.
    /// </summary>
    bool modeIsPixIn = false;
    /// <summary>
    /// Becomes true on the first pix-in success and splits that first answer, which shows the QR
    /// code, from the later status polls.
    /// </summary>
    bool receivedInitialResponse = false;
    /// <summary>
    /// Set once a final status or a fatal failure is reached. Scheduled polls check it, and the
    /// cancel button closes the screen only while it is set.
    /// </summary>
    bool finishedPix = false;
    /// <summary>
    /// Set by a cancel click while the flow is still running. Later pix-in polls then send 2
    /// instead of 1 as their second argument.
    /// </summary>
    bool cancelRequested = false;

    int pixValue = 0;
    int validator = 0;

    /// <summary>
    /// Handle of the one pending countdown. Every response handler stops it before scheduling
    /// another, so at most one poll is queued.
    /// </summary>
    Coroutine countRoutine;

    void Awake()
    {
        cancelButton.onClick.AddListener(() =>
        {
            OnCancelClick();
        });

        targetImage.ClearQRCode();
        targetImage.gameObject.SetActive(false);
    }

    public override void Activate()
    {
        base.Activate();
        gameTerminal.hardwareControl.contextEnter(ControlContext.PIX, null);

        // Integer Random.Range excludes its upper bound, so the validator is 0 to 99. The same
        // value goes with every request of this activation.
        validator = Random.Range(0, 100);
        // Disable leaves this true, so it must be cleared here or the first scheduled poll would
        // send nothing.
        finishedPix = false;

        if (modeIsPixIn)
        {
            PixIn();
        }
        else PixOut();
    }

    public override void Disable()
    {
        base.Disable();

        if (countRoutine != null)
        {
            StopCoroutine(countRoutine);
            countRoutine = null;
        }

        modeIsPixIn = false;
        pixValue = 0;
        validator = 0;
        receivedInitialResponse = false;
        finishedPix = true;
        cancelRequested = false;
        targetImage.gameObject.SetActive(false);
        gameTerminal.hardwareControl.contextExit(ControlContext.PIX);
        // Every close of this screen, cancel included, sends the cabinet state machine back to
        // LOBBY.
        Cabinet.FSM.Go(CabinetState.LOBBY);
    }

    public void LoadQRCodeImage(string url)
    {
        // Only the first code of an activation is shown. Later calls return early until Disable or
        // a final status hides the image.
        if (targetImage.gameObject.activeInHierarchy) return;

        targetImage.gameObject.SetActive(true);
        targetImage.SetImage(url);
    }

    public void OnCancelClick()
    {
        // A finished flow closes at once. Otherwise the request is only recorded, and the next
        // poll or final status acts on it.
        if (finishedPix)
        {
            Disable();
        }
        else cancelRequested = true;
    }

    public void SetModePixIn(int value)
    {
        modeIsPixIn = true;
        pixValue = value;
        cancelButton.gameObject.SetActive(true);
    }

    public void SetModePixOut()
    {
        modeIsPixIn = false;
        pixValue = 0;
        cancelButton.gameObject.SetActive(false);
    }

    void PixIn()
    {
        SetMessage("Aguarde");

        logger.DEBUG(LogCategory.PIX, "Pix IN routine started");
        // The opening request sends 0 as the second argument. Later polls send 1, or 2 once cancel
        // is requested.
        Cabinet.network.pixIn(pixValue, 0, validator);
    }

    void PixOut()
    {
        SetMessage("Aguarde");

        logger.DEBUG(LogCategory.PIX, "Pix OUT routine started");
        Cabinet.network.pixOut(validator);
    }

    public void PixInDataSucceded(PixInAnswer data)
    {
        if (countRoutine != null)
        {
            StopCoroutine(countRoutine);
            countRoutine = null;
        }

        // The first answer supplies the QR link and message and starts polling with 1, whatever
        // cancelRequested holds. It then returns without looking at paystatus.
        if (receivedInitialResponse == false)
        {
            receivedInitialResponse = true;

            LoadQRCodeImage(data.payLink);
            SetMessage(data.msg_line.GetMessagesWithLineBreaks());

            countRoutine = StartCoroutine(CountDownRoutine(Cabinet.model.pixInInterval, () =>
            {
                if (!finishedPix)
                {
                    Cabinet.network.pixIn(pixValue, 1, validator);
                }
            }));

            return;
        }

        // "paid" ends the flow but keeps the screen open with data.message until the player
        // presses cancel.
        if (data.paystatus.Equals("paid"))
        {
            finishedPix = true;
            targetImage.gameObject.SetActive(false);
            SetMessage(data.message);
        }
        else if (data.paystatus.Equals("invalid") || data.paystatus.Equals("expired") || data.paystatus.Equals("cancel"))
        {
            finishedPix = true;
            targetImage.gameObject.SetActive(false);
            SetMessage(data.message);

            // If the player already asked to cancel, a terminal status closes the screen without a
            // second click.
            if (cancelRequested) Disable();
        }
        else countRoutine = StartCoroutine(CountDownRoutine(Cabinet.model.pixInInterval, () =>
        {
            // Any other status counts as pending and is polled again after the interval.
            if (!finishedPix)
            {
                Cabinet.network.pixIn(pixValue, cancelRequested ? 2 : 1, validator);
            }
        }));
    }

    public void PixInDataFailed(bool closeScreen = false)
    {
        if (countRoutine != null)
        {
            StopCoroutine(countRoutine);
            countRoutine = null;
        }

        // A fatal failure ends the flow with a fixed message and leaves the screen waiting for the
        // cancel button.
        if (closeScreen)
        {
            finishedPix = true;
            SetMessage("A operação falhou, tente novamente mais tarde.");
        }
        else countRoutine = StartCoroutine(CountDownRoutine(Cabinet.model.pixInInterval, () =>
        {
            if (finishedPix) return;

            // A retry repeats the opening request (0) if no answer has arrived yet, and otherwise
            // sends a poll.
            if (receivedInitialResponse)
            {
                Cabinet.network.pixIn(pixValue, cancelRequested ? 2 : 1, validator);
            }
            else
            {
                Cabinet.network.pixIn(pixValue, 0, validator);
            }
        }));
    }

    IEnumerator CountDownRoutine(float milliseconds, System.Action callback)
    {
        // Converts the interval from milliseconds; for example, 3000 becomes 3 seconds.
        // WaitForSeconds uses scaled time, so a time scale of 0 holds the poll.
        var seconds = milliseconds / 1000f;
        yield return new WaitForSeconds(seconds);

        callback?.Invoke();
    }

    public void PixOutDataSucceded(PixOutAnswer data)
    {
        if (countRoutine != null)
        {
            StopCoroutine(countRoutine);
            countRoutine = null;
        }

        // Each field is applied only when it is non-empty, so an answer without payInfo or message
        // keeps the current QR code and text.
        if (!string.IsNullOrEmpty(data.payInfo))
        {
            LoadQRCodeImage(data.payInfo);
        }

        if (!string.IsNullOrEmpty(data.message))
        {
            SetMessage(data.message);
        }

        if (!string.IsNullOrEmpty(data.paystatus))
        {
            // "processed" and "error" end a pix-out. The cancel button, hidden in this mode, is
            // then shown so the player can close the screen.
            if (data.paystatus.Equals("processed") || data.paystatus.Equals("error"))
            {
                finishedPix = true;
                cancelButton.gameObject.SetActive(true);
                SetMessage(data.message);

                return;
            }
        }

        // Every other answer, including one with no paystatus, polls pixOut again after the
        // interval, which reuses pixInInterval.
        countRoutine = StartCoroutine(CountDownRoutine(Cabinet.model.pixInInterval, () =>
        {
            if (finishedPix)
            {
                cancelButton.gameObject.SetActive(true);
            }
            else Cabinet.network.pixOut(validator);
        }));
    }

    public void PixOutDataFailed(bool closeScreen = false)
    {
        if (countRoutine != null)
        {
            StopCoroutine(countRoutine);
            countRoutine = null;
        }

        // Works like PixInDataFailed, but also reveals the cancel button, since pix-out mode hides
        // it.
        if (closeScreen)
        {
            finishedPix = true;
            SetMessage("A operação falhou, tente novamente mais tarde.");

            cancelButton.gameObject.SetActive(true);
        }
        else countRoutine = StartCoroutine(CountDownRoutine(Cabinet.model.pixInInterval, () =>
        {
            if (finishedPix)
            {
                cancelButton.gameObject.SetActive(true);
            }
            else Cabinet.network.pixOut(validator);
        }));
    }
}
