/*
 * Displays the configured point-of-sale website in an embedded browser, with a refresh button that
 * appears only after a countdown. Activate starts the browser and a five-second countdown; when it
 * ends, the button is shown and the coroutine reference is cleared. Refresh hides the button and
 * restarts the countdown. Depending on browser state, it then restarts the browser process,
 * recreates only the GUI instance, waits, or reloads the page. Disable tears down the browser,
 * cancels any countdown and hides the button.
 */
using UnityEngine;
using System.Collections;
using com.telbeno.common.log;
using com.telbeno.cabinet;

public class PointOfSalePanel : OperatorPanel
{
    public ChromiumManager browser;
    public ChromiumGUI browserGui;
    public GameObject refreshButton;
    protected readonly ILog _logger = LoggerFactory.getLogger(typeof(PointOfSalePanel));

    /* Each time the page is refreshed, a countdown runs.
    While the countdown is active, the coroutine is not null. */
    private Coroutine countdownRoutine;
    private const float REFRESH_BUTTON_TIMER = 5;
    public override void Activate()
    {
        base.Activate();
        browserGui.URL = Cabinet.model.pos_website_url;
        browser.StartBrowser();
        countdownRoutine = StartCoroutine(CountdownRoutine(REFRESH_BUTTON_TIMER, ActivateRefreshButton));
    }

    public override void Disable()
    {
        browser.StopBrowser();
        browserGui.destroyCefInstance();
        base.Disable();
        if (countdownRoutine != null)
        {
            StopCoroutine(countdownRoutine);
            countdownRoutine = null;
        }
        refreshButton.SetActive(false);
    }

    private void ActivateRefreshButton()
    {
        countdownRoutine = null;
        refreshButton.SetActive(true);
    }

    public void Refresh()
    {
        //Refresh button is hidden, and then the refresh countdown is activated
        refreshButton.SetActive(false);
        // The countdown starts before the state checks, so the button comes back after five
        // seconds even when a branch below returns early.
        countdownRoutine = StartCoroutine(CountdownRoutine(REFRESH_BUTTON_TIMER, ActivateRefreshButton));
        if (!browser.Running) // Browser not running, or failed
        {
            if (browser.ProcessFailed)
            {
                _logger.DEBUG(LogCategory.SYSTEM, "Process failed, restarting browser");
                // The process may not be running, or may have crashed.
                browser.StopBrowser();
                browserGui.destroyCefInstance();
                browser.StartBrowser();
                return;
            }        
            _logger.DEBUG(LogCategory.SYSTEM, "Browser process still initializing, please wait");
        }
        else
        {
            // Browser is running: it might be busy or crashed and not respond.
            if (browser.isInitialized && !browser.instanceManager.IsConnected())
            {
                _logger.DEBUG(LogCategory.SYSTEM, "Browser not connected, restarting process");
                browser.StopBrowser();
                browserGui.destroyCefInstance();
                browser.StartBrowser();
                return;
            }
            if (browserGui.cefInstance == null || !browserGui.cefInstance.IsInitialized)
            {
                _logger.DEBUG(LogCategory.SYSTEM, "GUI rendering not initialized, restarting process");
                // Only the GUI instance is destroyed here, and the browser process keeps running.
                browserGui.destroyCefInstance();
                return;
            }

            // So refresh the page.
            browserGui.cefInstance.Eval("window.location.href = '" + EscapeForJavaScript(Cabinet.model.pos_website_url) + "';");
        }
    }

    /// <summary>
    /// Backslashes are doubled first so that the backslashes added for quotes and line breaks are
    /// not doubled again, for example a\b'c becomes a\\b\'c. Null and empty values are returned
    /// unchanged.
    /// </summary>
    private static string EscapeForJavaScript(string value)
    {
        if (string.IsNullOrEmpty(value)) return value;
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    private IEnumerator CountdownRoutine(float time, System.Action callback)
    {
        // A realtime wait, so the delay is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(time);
        callback?.Invoke();
    }
}
