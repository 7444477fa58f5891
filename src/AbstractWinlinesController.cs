/*
 * Drives a whole set of winlines built from pooled modules. ShowWinlines records the grid and win
 * data, spawns and builds one module per WinlineData, starts every intro at once and waits until
 * all have ended. It then starts LoopRoutine, which plays each module's loop one after another and
 * repeats while ValidateLoopCondition holds. EndWinlines, PauseWinlines and ResumeWinlines stop
 * the running routines and interrupt the modules, and a module that reports its end is despawned
 * through OnWinlineEnded. Almost every stage has a virtual hook or Before/After routine for
 * subclasses plus a public event, and stages run through coroutineHandler so
 * StopAndClearAllCoroutines halts them together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuavoVia.Pool;
using System;

public abstract class AbstractWinlinesController<WINLINE, GRIDSLOT, DATA> :
    PoolManagerGeneric<WINLINE>
    where WINLINE : AbstractWinlineModule<WINLINE, GRIDSLOT, DATA>
    where GRIDSLOT : AbstractGridSlot
    where DATA : struct
{
    public event Action<AbstractWinlinesController<WINLINE, GRIDSLOT, DATA>> OnWinlinesIntroStartedEvent;
    public event Action<AbstractWinlinesController<WINLINE, GRIDSLOT, DATA>> OnWinlinesIntroEndedEvent;
    public event Action<AbstractWinlinesController<WINLINE, GRIDSLOT, DATA>> OnWinlinesAfterShowIntroEvent;
    public event Action<int> OnWinlinesLoopStartedEvent;
    public event Action<int> OnWinlinesLoopEndEvent;
    public event Action<WINLINE> OnSingleWinlineLoopStartedEvent;
    public event Action<WINLINE> OnSingleWinlineLoopEndEvent;
    public event Action<AbstractWinlinesController<WINLINE, GRIDSLOT, DATA>> OnWinlinesEndedEvent;

    public int Loops { get; private set; }
    protected List<GRIDSLOT> AllSlots { get; private set; } = new List<GRIDSLOT>();
    protected List<GRIDSLOT> AllWinlineSlots { get; private set; } = new List<GRIDSLOT>();
    protected List<GRIDSLOT> NonWinlineSlots { get; private set; } = new List<GRIDSLOT>();
    protected WinlineData[] WinlinesData { get; set; }
    public List<WINLINE> Winlines => spawnedClonesList;
    public DATA Data { get; private set; }
    public int TotalPrize { get; private set; }

    /// <summary>
    /// These reusable yield instructions are built in Awake; each waits while its predicate is
    /// true, so callers can yield them again and again.
    /// </summary>
    public WaitWhile IntroWait { get; private set; }
    public WaitWhile EndWait { get; private set; }
    public WaitWhile PausedWait { get; private set; }

    public bool IsEnded => isEnded;
    public bool IsPaused => isPaused;
    public bool IsIntroRunning => isIntroRunning;
    public bool IsLoopingRunning => isLoopingRunning;

    protected Coroutine LoopCoroutine;
    protected Coroutine showWinlinesCoroutine;
    protected Coroutine endWinlinesCoroutine;
    protected Coroutine pauseWinlinesCoroutine;
    protected Coroutine resumeWinlinesCoroutine;
    protected List<Coroutine> introWinlinesCoroutines = new List<Coroutine>();
    protected CoroutineHandler coroutineHandler;

    protected bool isEnded;
    protected bool isPaused;
    protected bool isIntroRunning;
    protected bool isLoopingRunning;
    protected bool isEnding;

    protected override void Awake()
    {
        base.Awake();

        coroutineHandler = new CoroutineHandler(this);

        IntroWait = new WaitWhile(IntroIsRunning);
        EndWait = new WaitWhile(EndIsRunning);
        PausedWait = new WaitWhile(() => isPaused);
    }

    /// <summary>
    /// Adds each prize to TotalPrize and collects every slot used by any winline, counting shared
    /// slots once; with five slots and winlines {0,1} and {1,2}, AllWinlineSlots holds slots 0, 1
    /// and 2 and NonWinlineSlots holds slots 3 and 4.
    /// </summary>
    protected virtual void ProcessWinlineControllerData(List<GRIDSLOT> allSlots, WinlineData[] winlines, DATA data = default)
    {
        AllSlots = allSlots;
        WinlinesData = winlines;
        Data = data;

        for (int i = 0; i < winlines.Length; i++)
        {
            TotalPrize += winlines[i].prize;

            for (int j = 0; j < winlines[i].slotIndexes.Count; j++)
            {
                GRIDSLOT winlineSlot = allSlots[winlines[i].slotIndexes[j]];

                if (!AllWinlineSlots.Contains(winlineSlot))
                    AllWinlineSlots.Add(winlineSlot);
            }
        }

        NonWinlineSlots = allSlots.Except(AllWinlineSlots).ToList();
    }

    public Coroutine ShowWinlines(List<GRIDSLOT> allSlots, WinlineData[] winlines, DATA data = default)
    {
        // AllWinlineSlots is only appended to during processing, so it is cleared here first;
        // TotalPrize likewise restarts at zero before it is summed.
        AllWinlineSlots.Clear();
        introWinlinesCoroutines.Clear();
        isEnded = false;
        isEnding = false;
        isPaused = false;
        isIntroRunning = true;
        Loops = 0;
        TotalPrize = 0;

        ProcessWinlineControllerData(allSlots, winlines, data);

        IEnumerator ShowWinlinesRoutine()
        {
            OnShowWinlines();

            yield return BeforeShowIntroWinlinesRoutine();

            for (int i = 0; i < WinlinesData.Length; i++)
            {
                WINLINE builtWinline = BuildWinline(WinlinesData[i]);

                // Removing before adding keeps a reused pooled module from holding the handler
                // twice.
                builtWinline.OnEndEnded -= OnWinlineEnded;
                builtWinline.OnEndEnded += OnWinlineEnded;
            }

            OnWinlinesBuilded();
            
            for (int i = 0; i < Winlines.Count; i++)
            {
                StartIntroWinline(Winlines[i]);
            }
            
            OnShowIntroWinlinesStarted();
            OnWinlinesIntroStartedEvent?.Invoke(this);

            // IntroWait polls IntroIsRunning each frame until every module's intro has ended or an
            // end has cleared isIntroRunning.
            yield return IntroWait;

            OnWinlinesAfterShowIntroEvent?.Invoke(this);
            yield return AfterShowIntroWinlinesRoutine();
            OnShowIntroWinlinesFinished();
            OnWinlinesIntroEndedEvent?.Invoke(this);

            // TotalPrize holds the sum only during the intro phase and is zero once looping
            // begins.
            TotalPrize = 0;

            // EndWinlines may have been called during the intro; in that case no loop is started.
            if (isEnded || isEnding)
                yield break;
            
            if (LoopCoroutine != null)
                StopCoroutine(LoopCoroutine);
                
            LoopCoroutine = coroutineHandler.StartCoroutine(LoopRoutine());
        }

        showWinlinesCoroutine = coroutineHandler.StartCoroutine(ShowWinlinesRoutine());
    
        return showWinlinesCoroutine;
    }

    public Coroutine EndWinlines(bool animated = true)
    {
        // The coroutines were started on this object through coroutineHandler, so the
        // MonoBehaviour StopCoroutine used here can halt them.
        if (endWinlinesCoroutine != null)
            StopCoroutine(endWinlinesCoroutine);

        if (LoopCoroutine != null)
            StopCoroutine(LoopCoroutine);

        Loops = 0;        

        IEnumerator RoutineEndWinlines()
        {
            // Each module plays its end animation through its own handler and then kills itself.
            for (int i = 0; i < spawnedClonesList.Count; i++)
                spawnedClonesList[i].Interrupt(true);

            // EndWait holds while any spawned module still has EndAnimationIsEnded false.
            yield return EndWait;

            isEnded = true;

            coroutineHandler.StopAndClearAllCoroutines();

            OnEndWinlinesFinished();
            OnWinlinesEndedEvent?.Invoke(this);
        }

        OnEndWinlinesStarted();

        // Clearing isIntroRunning makes IntroIsRunning report false, which ends the intro wait at
        // once, and isEnding then keeps ShowWinlines from starting the loop.
        isEnding = true;
        isIntroRunning = false;
        isLoopingRunning = false;

        if (animated)
        {
            endWinlinesCoroutine = coroutineHandler.StartCoroutine(RoutineEndWinlines());
            return endWinlinesCoroutine;
        }

        // Interrupt(false) kills the module right away, and Kill raises OnEndEnded, whose handler
        // despawns it, so the loop walks a copy rather than the list that Despawn may change.
        List<WINLINE> spawnedWinlinesCopy = new List<WINLINE>(spawnedClonesList);

        for (int i = 0; i < spawnedWinlinesCopy.Count; i++)
            spawnedWinlinesCopy[i].Interrupt(false);

        isEnded = true;

        coroutineHandler.StopAndClearAllCoroutines();

        OnEndWinlinesFinished();
        OnWinlinesEndedEvent?.Invoke(this);
        // The instant path starts no coroutine, so callers get null.
        return null;
    }

    public Coroutine PauseWinlines(bool animated = true)
    {
        IEnumerator PauseWinlinesRoutine()
        {
            for (int i = 0; i < spawnedClonesList.Count; i++)
                spawnedClonesList[i].Interrupt(animated, false);

            // The this. qualifier picks the virtual hook rather than the local function with the
            // same name.
            yield return this.PauseWinlinesRoutine(animated);
        }

        // Stopping all handler coroutines also halts LoopRoutine and any show or end routine still
        // running.
        coroutineHandler.StopAndClearAllCoroutines();

        pauseWinlinesCoroutine = coroutineHandler.StartCoroutine(PauseWinlinesRoutine());
        // Set at once, so PausedWait blocks from this frame even while the pause routine is still
        // running.
        isPaused = true;
        return pauseWinlinesCoroutine;
    }

    public Coroutine ResumeWinlines(bool animated = true)
    {
        IEnumerator ResumeWinlinesCoroutineRoutine()
        {
            yield return ResumeWinlinesRoutine(animated);

            // After the hook, a fixed half-second passes before looping restarts from a fresh
            // LoopRoutine; isPaused stays true until then.
            yield return new WaitForSeconds(.5f);

            if (LoopCoroutine != null)
                StopCoroutine(LoopCoroutine);
                
            LoopCoroutine = coroutineHandler.StartCoroutine(LoopRoutine());

            isPaused = false;
        }

        coroutineHandler.StopAndClearAllCoroutines();

        resumeWinlinesCoroutine = coroutineHandler.StartCoroutine(ResumeWinlinesCoroutineRoutine());
        return resumeWinlinesCoroutine;
    }

    /// <summary>
    /// Spawns a pooled module under this transform at the origin; onBeforeBuild runs before Build
    /// so a subclass can set up the module first.
    /// </summary>
    protected virtual WINLINE BuildWinline(WinlineData winlineData, Action<WINLINE> onBeforeBuild = null)
    {
        WINLINE winline = Spawn(Vector3.zero, Quaternion.identity, transform, false, "", true);

        onBeforeBuild?.Invoke(winline);

        winline.Build(AllSlots, winlineData, null, Data);

        return winline;
    }

    protected virtual IEnumerator SingleWinlineLoopRoutine(WINLINE winlineModule)
    {
        yield return winlineModule.LoopAnimation();
    }

    protected virtual IEnumerator BeforeShowIntroWinlinesRoutine()
    {
        yield break;
    }

    protected virtual IEnumerator AfterShowIntroWinlinesRoutine()
    {
        yield break;
    }

    protected virtual bool IntroIsRunning()
    {
        // isIntroRunning is cleared only when the list is empty or every module's intro has ended:
        // with three modules where the second is unfinished, the loop breaks at index 1 and the
        // flag stays true. Only ShowWinlines sets it true again.
        if (spawnedClonesList.Count == 0)
            isIntroRunning = false;

        for (int i = 0; i < spawnedClonesList.Count; i++)
        {
            if (!spawnedClonesList[i].IntroAnimationIsEnded)
                break;

            if (i == spawnedClonesList.Count - 1)
                isIntroRunning = false;
        }

        return isIntroRunning;
    }

    protected virtual bool EndIsRunning()
    {
        // Any module still waiting on its end keeps the wait going; an empty list means nothing is
        // running.
        if (spawnedClonesList.Count > 0)
            return spawnedClonesList.Any(winlineModule => !winlineModule.EndAnimationIsEnded);

        return false;
    }

    protected virtual IEnumerator PauseWinlinesRoutine(bool animated)
    {
        yield break;
    }

    protected virtual IEnumerator ResumeWinlinesRoutine(bool animated)
    {
        yield break;
    }

    protected virtual void OnShowWinlines() { }

    protected virtual void StartIntroWinline(WINLINE winline)
    {
        // Intros start on the controller's handler in the same call, so they run in parallel
        // rather than one after another.
        introWinlinesCoroutines.Add(coroutineHandler.StartCoroutine(winline.IntroAnimation()));
    }

    protected void StopIntroWinlinesCoroutines()
    {
        for (int i = 0; i < introWinlinesCoroutines.Count; i++)
        {
            coroutineHandler.StopCoroutine(introWinlinesCoroutines[i]);
        }
    }

    protected virtual void OnWinlinesBuilded() { }

    protected virtual void OnShowIntroWinlinesStarted() { }

    protected virtual void OnShowIntroWinlinesFinished() { }

    protected virtual void OnLoopWinlinesStarted() { }

    protected virtual void OnLoopWinlinesFinished() { }

    protected virtual void OnEndWinlinesStarted() { }

    protected virtual void OnEndWinlinesFinished() { }

    private IEnumerator LoopRoutine()
    {
        isLoopingRunning = true;

        yield return BeforeLoopRoutine();

        // The do-while makes at least one pass even if ValidateLoopCondition is already false;
        // within a pass each module's loop is waited on in full before the next starts.
        do
        {
            yield return BeforeLoopRoutineRepeat();

            OnLoopWinlinesStarted();
            // Start events carry the count before the pass and end events the count after it, so
            // the first pass reports 0 and then 1.
            OnWinlinesLoopStartedEvent?.Invoke(Loops);

            for (int i = 0; i < spawnedClonesList.Count; i++)
            {
                WINLINE winline = spawnedClonesList[i];

                OnSingleWinlineLoopStartedEvent?.Invoke(winline);

                yield return SingleWinlineLoopRoutine(winline);

                OnSingleWinlineLoopEndEvent?.Invoke(winline);
            }

            Loops++;

            OnLoopWinlinesFinished();
            OnWinlinesLoopEndEvent?.Invoke(Loops);

            yield return AfterLoopRoutineRepeat();
        }
        while (ValidateLoopCondition());

        yield return AfterLoopRoutine();

        isLoopingRunning = false;
    }


    protected virtual IEnumerator BeforeLoopRoutine()
    {
        yield break;
    }

    protected virtual IEnumerator AfterLoopRoutine()
    {
        yield break;
    }

    protected virtual IEnumerator BeforeLoopRoutineRepeat()
    {
        yield break;
    }

    protected virtual IEnumerator AfterLoopRoutineRepeat()
    {
        yield break;
    }

    /// <summary>
    /// By default looping goes on for as long as any module is still spawned.
    /// </summary>
    protected virtual bool ValidateLoopCondition()
    {
        return spawnedClonesList.Count > 0;
    }

    protected virtual void OnWinlineEnded(WINLINE winlineModule)
    {
        // Unsubscribing first means a module that raises OnEndEnded twice, as an animated
        // Interrupt followed by Kill does, is despawned only once by this handler.
        winlineModule.OnEndEnded -= OnWinlineEnded;
        
        Despawn(winlineModule);
    }
}
