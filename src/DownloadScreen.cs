/*
 * Shows a status line that animates trailing dots while the screen is enabled, restarting the
 * animation on each enable and using any message set through SetMessage from the start of the next
 * cycle.
 */
using System.Collections;
using UnityEngine;

public class DownloadScreen : GameTerminalScreen<DownloadScreen>
{
    private string         initialStatus;
    private WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.5f);
    private bool           loadingAnimating;

    private void Awake()
    {
        initialStatus = status.text;
    }

    private void OnEnable()
    {
        StartCoroutine(ConnectingAnimation());
    }

    public override void SetMessage(string message)
    {
        initialStatus = message;
    }

    private void OnDisable()
    {
        loadingAnimating = false;
    }

    private IEnumerator ConnectingAnimation()
    {
        int count = 0;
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

            // Resetting here makes the loop restore the plain text before the next wait, so the
            // visible cycle is text, text., text.., text... at half-second steps.
            if (count == 4)
            {
                count = 0;
            }
        }
    }
}
