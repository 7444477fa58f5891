/*
 * Install screen for pix. On opening it requests installation, then repeats the request about once
 * a second while it is shown. Each answer either displays a QR code with a message and terminal
 * ID, or stores the terminal ID and starts authentication. A successful auth response closes the
 * screen.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.network;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PixInstallScreen : GameTerminalScreen<PixInScreen>
{
    [Header("Action buttons popup add value")]
    [SerializeField]
    private Button cancelPopupAddValueButton;

    [SerializeField]
    private QRCodeImage pixTargetImage;

    [SerializeField]
    private Text pixMessageText;

    private float pixInstallElapsedTimeMs;
    private float pixInstallIntervalMs = 1000;

    private void Awake()
    {
        cancelPopupAddValueButton.onClick.AddListener(() => OnCancelPopupAddValueClick());
    }

    public override void Activate()
    {
        base.Activate();
        gameTerminal.hardwareControl.contextEnter(ControlContext.PIX_IN);

        pixTargetImage.gameObject.SetActive(false);
        pixMessageText.text = "";

        Cabinet.network.pixInstall();
    }

    public void SetInstallData(PixInstallAnswer data)
    {
        // Status "0" shows the QR code and message; any other status saves the terminal ID on the
        // model and calls pixAuth.
        if (data.status == "0")
        {
            pixMessageText.text = data.message + "\nTerminal ID: " + data.terminalID;
            pixTargetImage.gameObject.SetActive(true);
            pixTargetImage.SetImage(data.qrCodeUrl);
        }
        else
        {
            Cabinet.model.pixTerminalID.Value = data.terminalID;
            Cabinet.network.pixAuth();
        }
    }

    public void SetInstallError()
    {
        pixMessageText.text = "Erro na instalação do pix.";
    }

    public void OnPixAuthResponse()
    {
        Disable();
    }

    // close the pix install popup
    public override void Disable()
    {
        base.Disable();
        gameTerminal.hardwareControl.contextExit(ControlContext.PIX_IN);
    }


    public void OnCancelPopupAddValueClick()
    {
        Disable();
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            // Adds up elapsed milliseconds: at 60 fps, about 60 frames of roughly 16.7 ms reach
            // the 1000 ms interval, then the counter resets to zero and another install request
            // goes out.
            pixInstallElapsedTimeMs += Time.deltaTime * 1000;
            
            if (pixInstallElapsedTimeMs >= pixInstallIntervalMs)
            {
                pixInstallElapsedTimeMs = 0;
                Cabinet.network.pixInstall();
            }
        }
    }
}
