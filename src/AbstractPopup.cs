/*
 * Base popup that counts a shown cash amount up from zero to a prize, taking longer for bigger
 * prizes. Appear starts Appear_Routine, which stores the prize, raises the started event, shows
 * zero, runs the rollup and then raises the ended event. The rollup runs a start hook, a
 * curve-driven count and an end hook in that order. Subclasses supply SetCashValue and may
 * override the hooks or the whole internal routine.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public abstract class AbstractPopup : MonoBehaviour
{
    [Header("Rollup References")]
    [SerializeField] protected float rollupMaxReference = 100;

    [SerializeField] protected float minRollupDuration = 1f;
    [SerializeField] protected float maxRollupDuration = 5f;
    [SerializeField] protected AnimationCurve rollupCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    protected int prize;
    protected abstract void SetCashValue(string cash);
    public event Action OnPopupStartedEvent;
    public event Action OnPopupEndedEvent;

    /// <summary>
    /// Prize is clamped into 0..rollupMaxReference, so with the default 100 a prize of 50 gives 0.5
    /// and a prize of 250 gives 1.
    /// </summary>
    protected virtual float RollupFactor => Mathf.Clamp(prize, 0, rollupMaxReference) / rollupMaxReference;
    /// <summary>
    /// Example: with the defaults, factor 0.5 gives Lerp(1, 5, 0.5) = 3 seconds.
    /// </summary>
    protected virtual float RollupDuration => Mathf.Lerp(minRollupDuration, maxRollupDuration, RollupFactor);

    public virtual IEnumerator Appear_Routine(int prize)
    {
        this.prize = prize;

        InvokeOnPopupStartedEvent();

        // The ended event waits for the whole internal routine, including any subclass end hook.
        yield return Appear_Routine_Internal(prize);

        InvokeOnPopupEndedEvent();
    }

    protected virtual IEnumerator Appear_Routine_Internal(int prize)
    {
        SetCashValue(PulltabsUtility.FormatCashNoCents(0));
	    
        yield return Rollup_Routine(prize);
    }

    protected IEnumerator Rollup_Routine(int prize)
    {
        yield return OnRollupStartedRoutine();

        yield return OnRollupRoutine(prize);

        yield return OnRollupEndedRoutine();
    }

    protected virtual IEnumerator OnRollupRoutine(int prize)
    {
        yield return CoroutineUtility.CurveRoutine(RollupDuration, rollupCurve, (t, v) =>
        {
            // v is the curve-eased progress; the cast truncates, so prize 100 at v 0.555 shows 55.
            SetCashValue(PulltabsUtility.FormatCash((int)Mathf.Lerp(0,prize,v), false));
            OnRollupUpdate(t, v);
        });
    }
    protected virtual IEnumerator OnRollupStartedRoutine()
    {
        yield break;
    }
    protected virtual void OnRollupUpdate(float linearTime, float easedTime)
    {
        
    }
    protected virtual IEnumerator OnRollupEndedRoutine()
    {
        yield break;
    }
    
    public virtual void Appear(int prize)
    {
        StartCoroutine(Appear_Routine(prize));
    }
    
    public virtual void EndPopup()
    {
        Debug.Log("End popup called on " + name);

        // Raises the ended event without stopping a running rollup.
        InvokeOnPopupEndedEvent();
    }

    protected void InvokeOnPopupEndedEvent()
    {
        OnPopupEndedEvent?.Invoke();
    }

    protected void InvokeOnPopupStartedEvent()
    {
        OnPopupStartedEvent?.Invoke();
    }
        
    public virtual void ResetPopup()
    {
        
    }
}
