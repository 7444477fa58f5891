/*
 * Animates a connecting status on the startup screen and can show a Pix installation QR panel over
 * it. While the screen is enabled, a coroutine adds a dot to the status text every half second of
 * real time and goes back to the stored base text after four dots. SetMessage changes only that
 * base text.
 */
using System.Collections;
using com.telbeno.cabinet;
using com.telbeno.common;
using UnityEngine;
using UnityEngine.UI;

public class StartupScreen : GameTerminalScreen<StartupScreen>
{
    /// <summary>
    /// One cached wait object serves every step of the loop.
    /// </summary>
    WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.5f);

    [SerializeField] GameObject pixInstallScreen;
    [SerializeField] QRCodeImage pixTargetImage;
    [SerializeField] Text pixMessageText;

    string initialStatus;
    bool loadingAnimating;

    void Awake()
    {
        // The scene's initial status text is the base until SetMessage replaces it.
        initialStatus = status.text;
    }

    void OnEnable()
    {
        StartCoroutine(ConnectingAnimation());
    }

    public override void SetMessage(string message)
    {
        // Nothing is written to the label here. The new text appears when the animation next
        // resets, up to about two seconds later.
        initialStatus = message;
    }

    void OnDisable()
    {
        loadingAnimating = false;
    }
    
    IEnumerator ConnectingAnimation()
    {
        var count = 0;
        loadingAnimating = true;

        while (loadingAnimating)
        {
            if (count == 0)
            {
                status.text = initialStatus;
            }

            yield return wait;
            status.text += ".";
            count++;

            // Trace: base, base., base.., base..., base...., then count returns to 0 and the text
            // resets to the base.
            if (count == 4) count = 0;
        }
    }

    public void ShowPixInstallScreen(string qr_code_url, string message, string terminalID)
    {
        pixMessageText.text = message + "\nTerminal ID: " + terminalID;
        
        // The message is updated on every call, but the QR code is generated only when the panel
        // is first shown.
        if (pixInstallScreen.gameObject.activeInHierarchy) return;

        pixInstallScreen.gameObject.SetActive(true);
        pixTargetImage.SetImage(qr_code_url);
    }

    public void HidePixInstallScreen()
    {
        pixInstallScreen.gameObject.SetActive(false);
    }
}
