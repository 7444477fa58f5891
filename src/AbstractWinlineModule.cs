/*
 * Base for one pooled winline: Build picks its slots out of the full grid by index and resets its
 * state. A controller then runs IntroAnimation, LoopAnimation and EndAnimation as coroutines, and
 * each one hands off to an abstract Internal routine that a subclass supplies. The Is…Ended flags
 * and Loops are the shared state that callers poll, and the three events report the end of each
 * phase. Interrupt and Kill stop every coroutine started on this object or through its handler;
 * Kill then runs the subclass cleanup and reports the end as if the end animation had finished.
 * Build must come before any animation, because the slots and midpoint are set there.
 */
using System.Collections;
using System.Collections.Generic;
using QuavoVia.Pool;
using UnityEngine;
using System;

/// <summary>
/// WINLINE is the concrete subclass itself, so OnEndEnded can hand listeners the derived type
/// through this as WINLINE.
/// </summary>
public abstract class AbstractWinlineModule<WINLINE, GRIDSLOT, DATA> : PoolObjectBehaviour
where WINLINE : AbstractWinlineModule<WINLINE, GRIDSLOT, DATA>
where GRIDSLOT : AbstractGridSlot
where DATA : struct
{
    public event Action OnIntroEnded;
    public event Action<int> OnLoopEnded;
    public event Action<WINLINE> OnEndEnded;

    public int Loops { get; private set; }
    public bool IntroAnimationIsEnded { get; private set; }
    public bool FirstLoopAnimationIsEnded { get; private set; }
    public bool EndAnimationIsEnded { get; private set; }
    public bool IsRunning { get; private set; }

    public List<GRIDSLOT> WinlineSlots => winlineSlots;
    public WinlineData WinlineData => winlineData;

    protected List<GRIDSLOT> allSlots;
    protected CoroutineHandler coroutineHandler;
    protected WinlineData winlineData;
    protected Vector3 winlineMidPoint;
    protected List<GRIDSLOT> winlineSlots = new List<GRIDSLOT>();
    protected DATA data;

    protected virtual void Awake()
    {
        coroutineHandler = new CoroutineHandler(this);
    }

    public virtual void Build(List<GRIDSLOT> allSlots, WinlineData winlineData, Action onBeforeBuild = null, DATA data = default)
    {
        // Every flag and the loop count are reset, so a pooled instance that ran before starts
        // clean.
        IntroAnimationIsEnded = false;
        FirstLoopAnimationIsEnded = false;
        EndAnimationIsEnded = false;
        IsRunning = false;
        Loops = 0;

        this.allSlots = allSlots;
        this.data = data;
        this.winlineData = winlineData;

        winlineSlots.Clear();
                
        for (int index = 0; index < winlineData.slotIndexes.Count; index++)
        {
            // Each slot index must be a valid position in allSlots; indexes {0, 4} pick the first
            // and fifth grid slots in that order.
            winlineSlots.Add(allSlots[winlineData.slotIndexes[index]]);
        }

        winlineMidPoint = GetMiddlePoint();

        // Runs last, after the slots and midpoint are already set.
        onBeforeBuild?.Invoke();
    }

    protected virtual Vector3 GetMiddlePoint()
    {
        return winlineSlots.AverageSlotsPosition();
    }
    
    public IEnumerator IntroAnimation()
    {
        IsRunning = true;

        // Run on this module, so that Interrupt can stop it.
        yield return StartCoroutine(InternalIntroAnimation());
        
        IntroAnimationEnd();
    }

    public IEnumerator LoopAnimation()
    {
        yield return StartCoroutine(InternalLoopAnimation());
        FirstLoopAnimationIsEnded = true;
        // Loops is incremented before the event, so the first finished loop reports 1.
        OnLoopEnded?.Invoke(++Loops);
    }

    public IEnumerator EndAnimation()
    {
        // The end routine is nested directly rather than started on this module, so it runs on
        // whichever runner drives EndAnimation.
        yield return InternalEndAnimation();
        EndAnimationIsEnded = true;
        OnEndEnded?.Invoke(this as WINLINE);
    }

    public void Interrupt(bool animated = true, bool kill = true)
    {
        coroutineHandler.StopAndClearAllCoroutines();
        StopAllCoroutines();

        if (animated)
        {
            IEnumerator AnimationCoroutine()
            {
                yield return EndAnimation();

                if (kill)
                    Kill();
            }

            coroutineHandler.StartCoroutine(AnimationCoroutine());
        }
        else if (kill)
            Kill();
    }

    protected void IntroAnimationEnd()
    {
        // Guards OnIntroEnded so it fires at most once per Build.
        if (IntroAnimationIsEnded)
            return;

        IntroAnimationIsEnded = true;

        OnIntroEnded?.Invoke();
    }

    public void Kill()
    {
        coroutineHandler.StopAndClearAllCoroutines();
        StopAllCoroutines();

        InternalKill();

        // The end is marked as finished even without an end animation, so anything polling
        // EndAnimationIsEnded is released.
        EndAnimationIsEnded = true;
        OnEndEnded?.Invoke(this as WINLINE);
    }

    protected abstract IEnumerator InternalIntroAnimation();

    protected abstract IEnumerator InternalLoopAnimation();

    protected abstract IEnumerator InternalEndAnimation();

    protected abstract void InternalKill();
    

    public override void OnSpawn()
    {
        gameObject.SetActive(true);
    }

    public override void OnDespawn()
    {
        coroutineHandler.StopAndClearAllCoroutines();
        gameObject.SetActive(false);
    }
}
