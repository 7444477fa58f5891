/*
 * Shows a QR code for a URL that was set beforehand, with a cancel button that closes the screen;
 * the QR image is hidden on load and on close.
 */
using com.telbeno.cabinet;
using System;
using UnityEngine.UI;
using UnityEngine;

public class PixChangeKeyScreen : GameTerminalScreen<PixChangeKeyScreen>
{
    [Header("QR CodeImage")]
    [SerializeField]
    private QRCodeImage targetImage;

    [Header("Action buttons")]
    [SerializeField]
    private Button cancelButton;

    private string targetURL = "";

    private void Awake()
    {
        cancelButton.onClick.AddListener(() => OnCancelClick());
        targetImage.ClearQRCode();
        targetImage.gameObject.SetActive(false);
    }

    public override void Activate()
    {
        base.Activate();

        LoadQRCodeImage(targetURL);
    }

    public override void Disable()
    {
        base.Disable();

        targetImage.gameObject.SetActive(false);
    }

    public void SetURL(string url)
    {
        targetURL = url;
    }

    private void LoadQRCodeImage(string url)
    {
        // An image that is already active is left as it is, so SetURL must come before Activate; a
        // new URL set while the code is shown is not drawn until Disable hides the image.
        if (targetImage.gameObject.activeInHierarchy)
            return;

        targetImage.gameObject.SetActive(true);
        targetImage.SetImage(url);
    }

    public void OnCancelClick()
    {
        Disable();
    }
}
