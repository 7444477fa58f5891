/*
 * Generic base for terminal screens, where T is the concrete subclass and names the logger. It
 * provides title and status text, activation and hiding with debug logging, and a retry countdown.
 * Activate hides every screen through the screen controller and then shows this one.
 * ActivateOverlay shows this screen without hiding the others.
 */
using System.Collections;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using com.telbeno.cabinet.context;
using UnityEngine;
using UnityEngine.UI;

public class GameTerminalScreen<T> : MonoBehaviour where T : GameTerminalScreen<T>
{
    /// <summary>
    /// Each concrete screen type gets its own logger, keyed by T.
    /// </summary>
    protected readonly ILog logger = LoggerFactory.getLogger(typeof(T));

    public Text status;
    public Text Title;

    protected GameTerminal gameTerminal { get { return GameTerminal.Instance; } }
    protected AbstractGameController gameController { get { return AbstractGameController.Instance; } }
    protected HardwareControl hardwareControl { get { return GameTerminal.Instance.hardwareControl; } }

    public void SetTitle(string value)
    {
        // Title is optional and skipped when unassigned. status has no such check in SetMessage.
        if (Title != null)
        {
            Title.text = value;
        }
    }

    public virtual void SetMessage(string message)
    {
        status.text = message;
    }

    public bool IsActive { get { return gameObject.activeSelf; } }

    public virtual void Activate()
    {
        GameTerminal.Instance.screenController.DisableAll(true);
        // The log line is written only on an actual hidden-to-shown change.
        if (!IsActive) logger.DEBUG(LogCategory.GAME, "Screen ENABLED " + gameObject.name);
        gameObject.SetActive(true);
    }

    public virtual void ActivateOverlay()
    {
        if (!IsActive) logger.DEBUG(LogCategory.GAME, "Screen ENABLED " + gameObject.name);
        gameObject.SetActive(true);
    }

    public virtual void Disable()
    {
        if (IsActive) logger.DEBUG(LogCategory.GAME, "Screen DISABLED " + gameObject.name);
        gameObject.SetActive(false);
    }

    protected void StartRetryCountdown(float time, System.Action countDownCallback, Text displayText)
    {
        StartCoroutine(RetryCountdown_Routine(time, countDownCallback, displayText));
    }

    private IEnumerator RetryCountdown_Routine(float time, System.Action countDownCallback, Text displayText)
    {
        // The template is captured once, so every tick replaces "##" in the original text rather
        // than in the previous number.
        var initialText = displayText.text;

        // Time is rounded up and reduced by one, then counted down to 0. For example, 3.2 becomes
        // 3, so "Retry in ##" shows 3, 2, 1, 0 for one wait each (four in all) before the
        // callback.
        time = Mathf.CeilToInt(time) - 1;
        WaitForSecondsCustom wait = YieldInstructionUtility.RequestWaitForSeconds(1);
        while (time >= 0)
        {
            displayText.text = initialText.Replace("##", time.ToString());
            yield return wait;
            time--;
        }
        // The pooled wait is returned before the callback runs.
        YieldInstructionUtility.ReleaseWaitForSeconds(wait);
        countDownCallback?.Invoke();
    }
}
