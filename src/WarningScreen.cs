/*
 * Shows passing warnings in one of two panels. The timed panel hides itself after a real-time
 * countdown; the manual panel stays until DeactivateManualWarning. SetWarning only stores text and
 * raises HasWarning, and ShowWarning later displays it for defaultTimer seconds. Each show or
 * deactivate method calls StopAllCoroutines, so at most one countdown runs, and a new call cancels
 * a pending hide and its callback.
 */
using System.Collections;
using System.Collections.Generic;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.common.log;
/// <summary>
/// this warnings are only used to notify some kind of situation in the screen. They are discarded by other screens and do not need human assistence.
/// </summary>
public class WarningScreen : MonoBehaviour
{
    private readonly ILog logger = LoggerFactory.getLogger(typeof(WarningScreen));

    [SerializeField] GameObject timedWarning;
    [SerializeField] Text timedWarningText;
    [Header("Timed popup config")]
    [SerializeField] float defaultTimer = 2f;

    [Header("Manual popup config")]
    [SerializeField] GameObject manualWarning;
    [SerializeField] Text manualWarningText;

    /// <summary>
    /// Cleared by showing, deactivating or disabling, so a stored warning is lost if the object is
    /// disabled before ShowWarning.
    /// </summary>
    bool hasWarning = false;

    public bool HasWarning => hasWarning;

    public void SetWarning(string message)
    {
        timedWarningText.text = message;
        hasWarning = true;
    }

    public void ShowWarning()
    {
        hasWarning = false;
        // The object is activated before the coroutine starts, because Unity cannot start a
        // coroutine on an inactive GameObject.
        ActivateDefaltWarning();
        StopAllCoroutines();
        StartCoroutine(CountdownRoutine(defaultTimer));
    }

    public void ActivateWarning(string message)
    {
        timedWarningText.text = message;
        ActivateDefaltWarning();
        // No countdown starts here, so this warning stays until a deactivate call or another
        // warning replaces it.
        StopAllCoroutines();
    }

    public void ActivateManualWarning(string message)
    {
        manualWarningText.text = message;
        ActivateManualWarning();
        StopAllCoroutines();
    }

    /// <summary>
    /// Replaces the timed text and starts a countdown of time seconds. When it ends the callback
    /// runs and the object hides.
    /// </summary>
    public void DeactivateWarning(string message, float time, System.Action callback = null)
    {
        timedWarningText.text = message;
        hasWarning = false;
        StopAllCoroutines();
        StartCoroutine(CountdownRoutine(time, callback));
    }
    
    public void DeactivateManualWarning()
    {
        hasWarning = false;
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    IEnumerator CountdownRoutine(float time, System.Action callback = null)
    {
        // Waits in real time, so a time scale of 0 does not delay the hide.
        yield return new WaitForSecondsRealtime(time);
        // The callback runs before the object hides.
        if (callback != null) callback();
        gameObject.SetActive(false);

        logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "FINISHING WARNING SCREEN CALLBACK ROUTINE");
    }

    void ActivateDefaltWarning()
    {
        gameObject.SetActive(true);
        timedWarning.SetActive(true);
        // Only one of the two panels is visible at a time.
        manualWarning.SetActive(false);
    }

    void ActivateManualWarning()
    {
        
        gameObject.SetActive(true);
        timedWarning.SetActive(false);
        manualWarning.SetActive(true);
    }

    public void OnDisable()
    {
        // Any disable, including one caused by another screen, clears a stored warning.
        hasWarning = false;
        gameObject.SetActive(false);

        logger.PLAYER_DEBUG(GameLogCategory.OPERATOR_SCREEN, "DISABLING WARNING SCREEN");
    }
}
