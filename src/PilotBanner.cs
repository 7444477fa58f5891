/*
 * Shows a banner when the carousel starts with auto-carousel enabled, and hides it half a second
 * after the hardware control context becomes attract mode.
 */
using System.Collections;
using UnityEngine;

public class PilotBanner : MonoBehaviour
{
    [SerializeField] private GameObject banner;

    private bool currentState = false;
    private Coroutine holdRoutine;

    private void Start()
    {
        com.telbeno.cabinet.Cabinet.model.onCarrousellActivated += () =>
        {
            if (com.telbeno.cabinet.Cabinet.model.ExecuteAutoCarrousel)
            {
                currentState = true;
                banner.gameObject.SetActive(currentState);
            }
        };
        banner.gameObject.SetActive(currentState);
    }

    private void Update()
    {
        // Requiring holdRoutine to be null allows only one pending hide; the callback clears it so
        // a later activation can start another.
        if (currentState == true
            && holdRoutine == null
            && GameTerminal.Instance != null
            && GameTerminal.Instance.hardwareControl.ContextOwner == com.telbeno.cabinet.context.ControlContext.ATTRACT_MODE)
        {
            if (holdRoutine != null)
                StopCoroutine(holdRoutine);
            holdRoutine = StartCoroutine(HoldRoutine(() =>
            {
                currentState = false;
                banner.gameObject.SetActive(currentState);
                holdRoutine = null;
            }));
        }
    }

    private IEnumerator HoldRoutine(System.Action callback)
    {
        // Once attract mode is seen, the banner stays up for this half second before the callback
        // hides it.
        yield return new WaitForSeconds(0.5f);
        callback?.Invoke();
    }
}
