/*
 * Runs a Unity slot grid through each spin. It hides the old symbols row by row, sets the new
 * symbols from the round data, and reveals them column by column or row by row, pausing for
 * expectation and scatter sequences. It then runs the collectable, expansion, substitution,
 * instant-win, pick-event and moving-element steps before raising the reveal-finished event.
 * Winline routines trigger the winning slots, fade their frames, show prize text through the
 * Animator and send prizes to the game controller. Running winline coroutines are kept in
 * winlineMainRoutines so that a new reveal or a cancel can stop them. The activeExpectation flag
 * is shared between the reveal loop and the column or row coroutines it starts.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using _Core._Scripts.Utility;
using SlotsGame.SharedResources;
using static UnityEngine.Debug;

public abstract class BaseGrid  : AbstractGrid
{
    /// <summary>
    /// Read in row-major order by AssembleSlots, one entry per slot, so it needs at least bounds.x
    /// * bounds.y entries; a 5x3 grid reads entries 0 to 14.
    /// </summary>
    [SerializeField] protected SymbolType[] startingSymbols;
    /// <summary>
    /// When false, Reveal_Routine still raises the reveal-finished event but skips EndReveal,
    /// leaving the end of the reveal to the subclass.
    /// </summary>
    protected bool executeNormalEndReveal = true;

    [Header("Base")]
    [SerializeField] protected Transform slotPivot;
    [SerializeField] protected GameObject slotPrefab;

    [Header("Winline")]
    [SerializeField] protected bool collectiveWinline;
    [SerializeField] protected Animator anim;
    [SerializeField] protected Text winlineOutput;
    [SerializeField] protected TextMeshProUGUI winlineOutputTM;
    [SerializeField] protected Transform winlinePivot;
    [SerializeField] protected Transform winlineTarget;
    [SerializeField] protected WinlineModuleBase[] winlineModules;

    [Header("References")]
    [SerializeField] protected GridRevealData revealData;
    [SerializeField] protected GridWinlineData winlineData;
    [SerializeField] protected GridExpectationData expectationData;
    [SerializeField] protected SymbolsSfxCollection SymbolSfxs;
    [Header("Bonus sfx handler")]
    [SerializeField] protected BonusSymbolSoundEffectHandler bonusEffectHandler;

    /// <summary>
    /// Reset at the start of each reveal from CheckIfGridWillExpandNextRound, and set true by
    /// CreateExpansionSlots; when true, ExpandGrid_Routine runs after the slots are revealed.
    /// </summary>
    protected bool gridWillExpand = false;
    /// <summary>
    /// Written by the column and row reveal coroutines and read by Reveal_Routine. It stays true
    /// while a column or row still has expectations to play, which holds the reveal loop before it
    /// moves on.
    /// </summary>
    protected bool activeExpectation = false;
    protected Vector3 winlineDefaultPosition;
    protected bool firstWinlineLoop;

    /// <summary>
    /// Cached top-left slot position used for expansion slots. Vector3.zero means it has not been
    /// computed yet, so a computed value that is itself zero is simply computed again on the next
    /// call.
    /// </summary>
    Vector3 startPivott = Vector3.zero;

    /// <summary>
    /// Sized to five by Setup; WinlineSubRoutineIndex and WinlineRepeatMainRoutineIndex both point
    /// into this array, and the later of two writes to a slot replaces the earlier handle.
    /// </summary>
    protected Coroutine[] winlineMainRoutines;
    protected Coroutine winlineTextRoutine;
    protected Coroutine winlineFrameRoutine;


    protected Dictionary<SymbolType, ExpectationSymbolHandler> expectationSymbolsHandlerDict = new Dictionary<SymbolType, ExpectationSymbolHandler>();
    /// <summary>
    /// Set by TriggerWinlineText when the prize is not a multiple of 100, and cleared by the next
    /// AveragePosition call, which clamps the x position only while the flag is set.
    /// </summary>
    protected bool fractalWinline = false;
    public Action OnWinlineLoopStart;
    /// <summary>
    /// Index of the winline Winline_Routine is currently showing; AddCurrentPrize uses it to pick
    /// the matching line's prize.
    /// </summary>
    protected int winlineIndex;
    /// <summary>
    /// Lerp factor read every LateUpdate: 0 puts the moving text pivot on winlinePivot, 1 on
    /// winlineTarget, and 0.5 halfway between them.
    /// </summary>
    public float winlineTextPostion;
    private Transform winlineMotionPivot;

    protected virtual void OnWinlineLoopStart_Subscription() { }

    /// <summary>
    /// Each timing and audio value comes from its serialized data asset through a virtual getter,
    /// so a subclass can change one value without editing the asset.
    /// </summary>
    protected virtual float HideSlotDelay { get { return revealData.slotOutDelay; } }
    protected virtual float HideRowDelay { get { return revealData.rowOutDelay; } }
    protected virtual float RevealPreDelay { get { return revealData.preDelay; } }
    protected virtual float RevealSlotDelay { get { return revealData.slotInDelay; } }
    protected virtual float RevealRowDelay { get { return revealData.rowInDelay; } }
    protected virtual float RevealFinalDelay { get { return revealData.finalDelay; } }

    protected virtual CustomAudioClip RevealInSfx { get { return revealData.inSfx; } }
    protected virtual CustomAudioClip RevealOutSfx { get { return revealData.outSfx; } }

    public override bool RevealPerColumn { get { return revealData.revealPerColumn; } }
    public override Vector2Int RevealDirection { get { return revealData.InDirection; } }

    protected virtual float WinlinesStartDelay { get { return winlineData.startDelay; } }
    protected virtual float WinlineSlotsDelay { get { return winlineData.slotsDelay; } }
    protected virtual float WinlineTextDelay { get { return winlineData.textDelay; } }
    protected virtual float WinlineFrameDuration { get { return winlineData.frameDuration; } }
    protected virtual AnimationCurve WinlineFrameCurve { get { return winlineData.frameCurve; } }
    protected virtual float WinlineInterval { get { return winlineData.interval; } }
    protected virtual float WinlinesRepeatDelay { get { return winlineData.repeatDelay; } }
    protected virtual float FirstLoopExtraDelay { get { return winlineData.firstLoopExtraDelay; } }
    protected virtual bool WinlinesAdjustPosition { get { return winlineData.adjustsPosition; } }
    /// <summary>
    /// World-space x limits that AveragePosition clamps to, only when the prize set fractalWinline.
    /// </summary>
    protected virtual float winlinePositionLimit_Left => -2.8f;
    protected virtual float winlinePositionLimit_Right => 2.4f;

    protected virtual float ExpectStartDelay { get { return expectationData.startDelay; } }
    protected virtual float ExpectMidDelay { get { return expectationData.midDelay; } }
    protected virtual float ExpectEndDelay { get { return expectationData.endDelay; } }
    protected virtual bool PostRevealExpectation { get { return expectationData.postRevealExpectation; } }
    protected virtual AudioClipCollection ExpectationSfx { get { return expectationData.sfx; } }
    /// <summary>
    /// When true, RunScatterExpectations leaves the soundtrack alone: it does not stop it, start
    /// the expectation track, or resume the default track.
    /// </summary>
    protected virtual bool bypassExpectationSoundTrackCalls { get; }
    /// <summary>
    /// Passed as the track duration when the column reveal starts an expectation clip; the base
    /// value is 0.
    /// </summary>
    protected virtual float ExpectationTrackDuration { get { return 0F; } }

    public Transform SlotPivot { get { return slotPivot != null ? slotPivot : this.transform; } }
    public Animator Animator { get { return anim; } }

    /// <summary>
    /// Builds a new list from the data asset on each call, so changes to the returned list do not
    /// reach the asset.
    /// </summary>
    public override List<SymbolType> ExpectationSymbols => new(expectationData.expectationSymbols);
    public override List<SymbolType> RemovedSymbolsForScatterExpectations => new(expectationData.removedSymbolsForScatterExpectations);

    protected virtual bool hasPickEvent { get { return currentData.pickEventData != null; } }

    /// <summary>
    /// Joins the main routine slots with the text and frame routines into one new array; after
    /// Setup that is 5 + 2 = 7 entries, and before Setup it is an empty array.
    /// </summary>
    protected virtual Coroutine[] WinlineCoroutines
    {
        get
        {
            if (winlineMainRoutines == null) { return new Coroutine[0]; }

            int mainRoutinesLegth = winlineMainRoutines.Length;
            Coroutine[] routines = new Coroutine[mainRoutinesLegth + 2];

            for (int i = 0; i < winlineMainRoutines.Length; i++) { routines[i] = winlineMainRoutines[i]; }
            routines[mainRoutinesLegth] = winlineTextRoutine;
            routines[mainRoutinesLegth + 1] = winlineFrameRoutine;

            return routines;
        }
    }

    protected int WinlineMainRoutineIndex { get { return 0; } }
    protected int WinlineSubRoutineIndex { get { return 1; } }
    protected int WinlineRepeatMainRoutineIndex { get { return 2; } }
    protected int WinlineRepeatSubRoutineIndex { get { return 3; } }

    public GridData CurrentData { get { return currentData as GridData; } }
    public int LastSlotIndex
    {
        get
        {
            Vector2Int dir = revealData.InDirection;
            // For InDirection (1, 1) on a 5x3 grid the corner is (4, 2), and for (-1, -1) it is
            // (0, 0).
            Vector2Int slotCoord = new Vector2Int(dir.x > 0 ? bounds.x - 1 : 0, dir.y > 0 ? bounds.y - 1 : 0);
            return this.GetIndex(slotCoord);
        }
    }

    /// <summary>
    /// Binds the moving text pivot to winlinePivot's first child and registers one expectation
    /// handler per configured symbol. Dictionary.Add throws if the same symbol is listed twice.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (winlinePivot) { winlineMotionPivot = winlinePivot.GetChild(0); }

        if (expectationData != null)
        {
            for (int i = 0; i < ExpectationSymbols.Count; i++)
            {
                expectationSymbolsHandlerDict.Add(ExpectationSymbols[i], new(ExpectationSymbols[i]));
            }
        }
    }

    /// <summary>
    /// Runs after the frame's Update and animation, so the lerp uses the final pivot and target
    /// positions of the frame.
    /// </summary>
    void LateUpdate()
    {
        if (winlinePivot && winlineTarget)
        { winlineMotionPivot.position = Vector3.Lerp(winlinePivot.position, winlineTarget.position, winlineTextPostion); }
    }

    /// <summary>
    /// Records the pivot's rest position for AlignWinlineText and prepares an empty module array
    /// and the routine slots before base.Setup runs, so the loops that use them never meet a null
    /// array.
    /// </summary>
    protected override void Setup()
    {
        if (winlinePivot != null) { winlineDefaultPosition = winlinePivot.position; }

        if (winlineModules == null) { winlineModules = new WinlineModuleBase[0]; }

        winlineMainRoutines = new Coroutine[5];

        base.Setup();
    }

    /// <summary>
    /// Lays slots out row-major from a top-left anchor. The anchor uses integer halves: on a 5x3
    /// grid it is (-2 * spacing.x, 1 * spacing.y), so slot (0,0) sits there and x grows right while
    /// y grows down.
    /// </summary>
    protected override void AssembleSlots()
    {
        Vector3 startPivot = new Vector3((bounds.x / 2) * spacing.x * -1, (bounds.y / 2) * spacing.y);
        int iterator = 0;

        for (int y = 0; y < bounds.y; y++)
        {
            for (int x = 0; x < bounds.x; x++)
            {
                GridSlot newSlot = Instantiate(slotPrefab, SlotPivot).GetComponent<GridSlot>();
                newSlot.transform.localPosition = startPivot + new Vector3(x * spacing.x, y * spacing.y * -1);
                newSlot.SetSymbol(startingSymbols[iterator]);
                newSlot.SetCoords(new Vector2Int(x, y));
                newSlot.name = string.Format("GridSlot_{0},{1}", x, y);

                slots.Add(newSlot);

                iterator++;
            }
        }
    }

    /// <summary>
    /// Appends blank slots for a grid that grows by one row, one column, or both. From 5x3 to 6x4
    /// it adds row y=3 with x=0..5 (six slots) and then column x=5 with y=0..2 (three slots), which
    /// gives 24 slots for the new 6x4 bounds.
    /// </summary>
    protected void CreateExpansionSlots(Vector2Int expansion)
    {
        if (startPivott == Vector3.zero)
        { startPivott = new Vector3((bounds.x / 2) * spacing.x * -1, (bounds.y / 2) * spacing.y); }

        int indexToAdd = bounds.x * bounds.y;
        bool addColumn = false;
        bool addRow = false;

        if (expansion.x > bounds.x)
        { addColumn = true; }
        if (expansion.y > bounds.y)
        { addRow = true; }

        if (addRow)
        {
            //First quadrant
            int yIndexToSet = expansion.y - 1;

            for (int x = 0; x < expansion.x; x++)
            {
                CreateBlankSlot(startPivott, indexToAdd, yIndexToSet, x);
                indexToAdd++;
            }
        }
        if (addColumn)
        {
            //Second quadrant
            int xIndexToSet = expansion.x - 1;

            // When a row was also added, its corner slot already exists, so the column stops one
            // short of the new height.
            for (int y = 0; y < (addRow ? expansion.y - 1 : expansion.y); y++)
            {
                CreateBlankSlot(startPivott, indexToAdd, y, xIndexToSet);
                indexToAdd++;
            }
        }

        bounds = expansion;
        gridWillExpand = true;
    }

    /// <summary>
    /// Expansion slots get no symbol and are set visible outside the sprite mask, and their grid
    /// reference is set here directly.
    /// </summary>
    void CreateBlankSlot(Vector3 startPivot, int index, int y, int x)
    {
        GridSlot newSlot = Instantiate(slotPrefab, SlotPivot).GetComponent<GridSlot>();

        newSlot.transform.localPosition = startPivot + new Vector3(x * spacing.x, y * spacing.y * -1);
        newSlot.SetCoords(new Vector2Int(x, y));
        newSlot.name = string.Format("GridSlot_{0},{1}", x, y);
        newSlot.ToggleMaskInteractions(SpriteMaskInteraction.VisibleOutsideMask);
        newSlot.grid = this;
        slots.Add(newSlot);
    }

    /// <summary>
    /// Stops winline coroutines and modules before the reveal starts, so looping winline animations
    /// do not overlap the hiding and revealing of slots.
    /// </summary>
    protected override void PlayReveal()
    {
        InterruptWinlineRoutinesAndModules();
        StartCoroutine(Reveal_Routine());
    }

    /// <summary>
    /// Stops each running routine in the combined list and interrupts every winline module.
    /// </summary>
    protected virtual void InterruptWinlineRoutinesAndModules()
    {
        for (int i = 0; i < WinlineCoroutines.Length; i++)
        {
            if (WinlineCoroutines[i] != null)
            {
                StopCoroutine(WinlineCoroutines[i]);
                WinlineCoroutines[i] = null;
            }
        }

        for (int i = 0; i < winlineModules.Length; i++)
        { winlineModules[i].Interrupt(); }
    }

    public override void CancelWinlines()
    {
        InterruptWinlineRoutinesAndModules();
        base.CancelWinlines();
    }

    /// <summary>
    /// Copies activeExpectation into enterExpectation. Reveal_Routine calls it right after starting
    /// a column coroutine, which has already set the flag by then.
    /// </summary>
    public virtual void ExecuteOnExpectationStart()
    {
        if (!activeExpectation)
        {
            enterExpectation = false;
            return;
        }

        enterExpectation = true;
    }

    public virtual IEnumerator ExecuteOnExpectationEnd(int columnRevealIndex)
    {
        enterExpectation = false;

        yield break;
    }

    /// <summary>
    /// Cleared by ExecuteOnExpectationEnd after each column; subclasses can read it to tell whether
    /// the current column played an expectation.
    /// </summary>
    protected bool enterExpectation = false;
    /// <summary>
    /// Hides the current symbols, applies the new ones from currentData, then reveals column by
    /// column or row by row, and runs the optional post-reveal steps in a fixed order.
    /// </summary>
    protected override IEnumerator Reveal_Routine()
    {
        if (RevealPreDelay > 0) { yield return RevealRoutine_PreDelay(); }

        // Clears the winline Animator state so prize text from the last spin does not stay visible
        // during the new reveal.
        anim.SetBool("Active", false);
        anim.ResetTrigger("Loop");
        // Decided before the slots hide, so ExpandGrid_Routine later in this routine works from
        // this spin's data.
        this.gridWillExpand = CheckIfGridWillExpandNextRound();

        InvokeRevealSymbolsOutStartedEvent();

        yield return StartCoroutine(HideSlots_Routine());

        // The new symbols are set only after every hide step has finished, so the old symbols are
        // never replaced while they are still visible.
        SetSymbols(currentData.symbols);

        InvokeRevealSymbolsInStartedEvent();

        ExpectationData[] expectations = currentData.expectationsData;
        Vector2Int dir = revealData.InDirection;

        if (RevealPerColumn)
        {
            // Columns run in InDirection.x order: on a 5-wide grid with dir.x = -1 the loop visits
            // 4, 3, 2, 1, 0.
            int columnRevealStartIndex = dir.x > 0 ? 0 : bounds.x - 1;

            for (int i = columnRevealStartIndex; i >= 0 && i < bounds.x; i += dir.x)
            {
                ExpectationData[] columnExpectations = GetColumnExpectations(expectations, i);

                activeExpectation = false;
                
                // Unity runs a started coroutine synchronously up to its first yield. By the next
                // line, RevealColumn_Routine has already set activeExpectation from this column's
                // expectations.
                StartCoroutine(RevealColumn_Routine(i, columnExpectations, false));

                ExecuteOnExpectationStart();

                // Only columns with expectations hold the loop; other columns overlap, staggered
                // by RevealRowDelay alone.
                if (activeExpectation)
                { 
                    //Espera as animacoes acontecerem
                    yield return WaitColumnActiveExpectations(columnExpectations);
                }

                yield return ExecuteOnExpectationEnd(i);
                
                if (RevealRowDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(RevealRowDelay); }
            }
        }
        else
        {
            int rowRevealStartIndex = dir.y > 0 ? 0 : bounds.y - 1;

            for (int i = rowRevealStartIndex; i >= 0 && i < bounds.y; i += dir.y)
            {
                ExpectationData[] rowExpectations = GetRowExpectations(expectations, i);

                activeExpectation = false;

                // As with columns, the row coroutine sets activeExpectation before its first
                // yield, so the check below sees this row's state.
                StartCoroutine(RevealRow_Routine(i, rowExpectations));

                if (activeExpectation)
                {
                    yield return WaitRowActiveExpectations(rowExpectations);
                }

                if (RevealRowDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(RevealRowDelay); }
            }
        }

        // Steps after the reveal run one after another: collectables, grid expansion,
        // substitution, instant win, pick event, final delay, then the moving element.
        if (currentData.hasCollectable) { yield return PlayCollectables(); }

        if(gridWillExpand) { yield return StartCoroutine(ExpandGrid_Routine()); }

        if (currentData.hasSubstitution) { yield return PlaySubstitution(currentData.substitutionData); }

        if (currentData.hasInstantWin) { yield return PlayInstantWin(); }

        if (hasPickEvent) { yield return PlayPickEvent(); }

        if(RevealFinalDelay > 0) { yield return RevealRoutine_FinalDelay(); }

        yield return PlayMovingElement();

        InvokeRevealFinishedEvent();

        if(executeNormalEndReveal)
            EndReveal();
    }

    /// <summary>
    /// Polls activeExpectation every frame; the reveal coroutine clears it once every expectation
    /// in its column has played.
    /// </summary>
    protected virtual IEnumerator WaitColumnActiveExpectations(ExpectationData[] columnExpectations)
    {
        Log("Waiting for column expectation");
        yield return new WaitWhile(() => 
        {
            return activeExpectation;
        });
        Log("Waited");
    }

    protected virtual IEnumerator WaitRowActiveExpectations(ExpectationData[] rowExpectations)
    {
        Log("Waiting for row expectation");
        yield return new WaitWhile(() => 
        {
            return activeExpectation;
        });
        Log("Waited");
    }

    protected virtual IEnumerator RevealRoutine_FinalDelay()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(RevealFinalDelay);
    }

    protected virtual IEnumerator RevealRoutine_PreDelay()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(RevealPreDelay);
    }

    /// <summary>
    /// Reveals one column slot by slot in the reveal data's vertical direction. Slots that end an
    /// expectation play a suspense sequence first; the others just appear. Reveal_Routine passes
    /// false for skipScatterExpectation.
    /// </summary>
    protected virtual IEnumerator RevealColumn_Routine(int columnRevealIndex, ExpectationData[] expectations, bool skipScatterExpectation)
    {
        (ExpectationData[] expecsWithoutScatter_Column, ExpectationData[] scatterExpecs_Column) = ProcessExpectations(columnRevealIndex, expectations);

        // Scatter expectations play as one block before any slot in this column appears.
        if (scatterExpecs_Column.Length > 0 && !skipScatterExpectation)
        {
            activeExpectation = true;
            yield return StartCoroutine(RunScatterExpectations(scatterExpecs_Column, columnRevealIndex));
        }

        expectations = expecsWithoutScatter_Column;

        // Set again after the scatter block, so a column with only scatter expectations releases
        // Reveal_Routine once the block ends.
        activeExpectation = expectations.Length > 0;

        var columnRevealData = GetRevealData(columnRevealIndex);
        int dir = columnRevealData.InDirection.y;
        // Row-major index of the column's bottom slot: on a 5x3 grid, column 2 ends at 5 * 2 + 2 =
        // 12, so the loop visits 2, 7, 12 when dir is positive and 12, 7, 2 when it is negative.
        int columnEnd = (bounds.x * (bounds.y - 1)) + columnRevealIndex;
        int slotRevealStart = dir < 0 ? columnEnd : columnRevealIndex;
        int displayedExpectations = 0;

        List<ExpectationData> performedExpectations = new();

        for (int slotIndex = slotRevealStart; slotIndex >= columnRevealIndex && slotIndex <= columnEnd; slotIndex += (dir * bounds.x))
        {
            bool valid = false;

            // An expectation plays at the slot given by its LastIndex, so several expectations
            // that end on the same slot play together.
            ExpectationData[] currentExpectations = expectations.Where(e => e.LastIndex == slotIndex).ToArray();
            SymbolType symbol = SymbolType.wild;

            if (currentExpectations.Length > 0)
            {
                // OrderBy on the bool puts non-bonus symbols first (false sorts before true), so a
                // bonus symbol is chosen only when every expectation here has one.
                symbol = currentExpectations.OrderBy(e => PulltabsUtility.IsBonusSymbol(e.symbol)).First().symbol;

                if (ExpectStartDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(ExpectStartDelay); }

                Singleton<SoundManager>.Instance.StopTrack();
                // The clip is picked by how many expectations this column has already shown, so
                // the second expectation in a column asks for clip 1.
                Singleton<SoundManager>.Instance.PlayTrack(ExpectationSfx?.GetClip(displayedExpectations), ExpectationTrackDuration);

                PlayExpectationEffect(symbol, columnRevealIndex);

                displayedExpectations++;

                for (int i = 0; i < currentExpectations.Length; i++)
                {
                    if (currentExpectations[i].valid)
                    { valid = true; }
                    // Puts every slot in the expectation's index array except the final entry into
                    // its expecting state; the final slot is revealed by ExpectedSlotAppear below.
                    for (int j = 0; j < currentExpectations[i].slotIndexes.Length - 1; j++)
                    {
                        //Set slots expectation
                        slots[currentExpectations[i].slotIndexes[j]].Expect();
                    }
                }

                float symbolWaitDuration = expectationData.GetExpectationDuration(symbol);
                float vfxWaitDuration = expectationData.GetExpectationVfxDuration(symbol);

                if (symbolWaitDuration > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(symbolWaitDuration); }

                // The layout receives the column index as the reel index and the slot that ends
                // the expectation.
                Singleton<AbstractGameLayout>.Instance.SlotExpectationActions(valid, slotIndex, columnRevealIndex, symbol);

                if (vfxWaitDuration > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(vfxWaitDuration); }

                PlayExpectationEndEffect(valid);

                CustomAudioClip audio = valid ? expectationData.onSuccessSfx : expectationData.onFailSfx;

                Log(string.Format("Playing {0}", audio));
                Singleton<SoundManager>.Instance.PlaySingle(audio);

                ExpectedSlotAppear(slotIndex);
            }
            else
            {
                yield return RevealColumn_SymbolAppear(slotIndex, columnRevealIndex);
            }

            // Runs for every slot; it does nothing when the slot had no expectation.
            RevealColumn_ResumeSoundTrack(valid, symbol, currentExpectations);

            if (currentExpectations.Length > 0)
            {
                if (valid)
                {
                    yield return RevealColumn_PostExpectation(valid, slotIndex, currentExpectations, expectations, performedExpectations);
                }

                // Once the performed count reaches the number of expectations, activeExpectation
                // drops and Reveal_Routine's wait ends, while this coroutine may still be
                // revealing the rest of the column.
                performedExpectations.AddRange(currentExpectations);

                if (performedExpectations.Count >= expectations.Length)
                { activeExpectation = false; }

                // A failed expectation skips the per-slot delay, so the next slot follows at once.
                if (!valid) { continue; }
            }

            yield return RevealColumn_RevealSlotDelay(columnRevealIndex, expectations);
        }
    }

    /// <summary>
    /// Default appearance for slots without an expectation; it yields one frame so the column
    /// reveal advances at most one such slot per frame.
    /// </summary>
    protected virtual IEnumerator RevealColumn_SymbolAppear(int slotIndex, int columnIndex)
    {
        slots[slotIndex].Appear();
        OnReveal(slotIndex);
        yield return null;
    }

    protected virtual IEnumerator RevealColumn_RevealSlotDelay(int columnIndex, ExpectationData[] expectations)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(RevealSlotDelay);
    }

    /// <summary>
    /// Runs only for valid expectations: an optional mid delay, then the PostRevealExpect hook when
    /// the data enables it, then an optional end delay. The row reveal also calls it.
    /// </summary>
    protected virtual IEnumerator RevealColumn_PostExpectation(bool valid, int slotIndex, ExpectationData[] currentExpectations, ExpectationData[] expectations, List<ExpectationData> performedExpectations)
    {
        if (ExpectMidDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(ExpectMidDelay); }

        if (PostRevealExpectation)
        {
            PostRevealExpect(currentExpectations, slotIndex);
        }

        if (ExpectEndDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(ExpectEndDelay); }
    }

    /// <summary>
    /// Restores the default soundtrack after an expectation, unless the expectation was valid and
    /// its symbol is a bonus symbol; then the expectation audio is left playing.
    /// </summary>
    protected virtual void RevealColumn_ResumeSoundTrack(bool valid, SymbolType symbol, ExpectationData[] currentExpectations)
    {
        if (currentExpectations.Length > 0)
        {
            bool resumeTrack = true;

            if (valid)
            { resumeTrack = !symbol.IsBonusSymbol(); }

            if (resumeTrack)
            { Singleton<AbstractGameLayout>.Instance.PlayDefaultSoundtrack(); }
        }
    }

    /// <summary>
    /// Same flow as the column reveal, but it walks one row horizontally. Unlike the column path,
    /// OnReveal runs for every slot here, and the expectation clip is not chosen by count.
    /// </summary>
    protected virtual IEnumerator RevealRow_Routine(int rowIndex, ExpectationData[] expectations)
    {
        (ExpectationData[] expecsWithoutScatter_Row, ExpectationData[] scatterExpecs_Row) = ProcessExpectations(rowIndex, expectations);

        if (scatterExpecs_Row.Length > 0)
        {
            activeExpectation = true;
            // Row scatter sequences always report reel index 0 to the layout.
            yield return StartCoroutine(RunScatterExpectations(scatterExpecs_Row, 0));
        }

        expectations = expecsWithoutScatter_Row;

        activeExpectation = expectations.Length > 0;


        var rowRevealData = GetRevealData(rowIndex);

        Vector2Int dir = rowRevealData.InDirection;
        // First slot of the row: on a 5-wide grid, row 1 starts at 5 moving right or at 9 moving
        // left, and the loop stays inside 5..9.
        int slotRevealStart = dir.x > 0 ? (rowIndex * bounds.x) : ((rowIndex + 1) * bounds.x - 1);

        List<ExpectationData> performedExpectations = new();

        for (int slotIndex = slotRevealStart; slotIndex >= rowIndex * bounds.x && slotIndex < (rowIndex + 1) * bounds.x; slotIndex += dir.x)
        {
            bool valid = false;

            ExpectationData[] currentExpectations = expectations.Where(e => e.LastIndex == slotIndex).ToArray();
            SymbolType symbol = SymbolType.wild;

            if (currentExpectations.Length > 0)
            {
                symbol = currentExpectations.OrderBy(e => PulltabsUtility.IsBonusSymbol(e.symbol)).First().symbol;

                if (ExpectStartDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(ExpectStartDelay); }

                Singleton<SoundManager>.Instance.StopTrack();
                Singleton<SoundManager>.Instance.PlayTrack((CustomAudioClip)ExpectationSfx);

                for (int i = 0; i < currentExpectations.Length; i++)
                {
                    if (currentExpectations[i].valid)
                    { valid = true; }
                    for (int j = 0; j < currentExpectations[i].slotIndexes.Length - 1; j++)
                    {
                        //Set slots expectation
                        slots[currentExpectations[i].slotIndexes[j]].Expect();
                    }
                }

                float symbolWaitDuration = expectationData.GetExpectationDuration(symbol);
                float vfxWaitDuration = expectationData.GetExpectationVfxDuration(symbol);

                if (symbolWaitDuration > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(symbolWaitDuration); }

                // The slot's column inside the row is passed as the reel index: slot 7 in row 1 of
                // a 5-wide grid gives 7 - 5 = 2.
                Singleton<AbstractGameLayout>.Instance.SlotExpectationActions(valid, slotIndex, slotIndex - (rowIndex * bounds.x), symbol);

                if (vfxWaitDuration > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(vfxWaitDuration); }
            }

            // The track resumes after any failed expectation and after valid ones with non-bonus
            // symbols; slots without an expectation leave it alone.
            bool resumeTrack = false;

            if (valid)
            {
                ExpectedSlotAppear(slotIndex);
                resumeTrack = !symbol.IsBonusSymbol();
            }
            else
            {
                slots[slotIndex].Appear();
                resumeTrack = currentExpectations.Length > 0;
            }

            if (resumeTrack)
            { Singleton<AbstractGameLayout>.Instance.PlayDefaultSoundtrack(); }

            OnReveal(slotIndex);

            if (currentExpectations.Length > 0)
            {
                if (valid)
                {
                    yield return RevealColumn_PostExpectation(valid, slotIndex, currentExpectations, expectations, performedExpectations);
                }

                performedExpectations.AddRange(currentExpectations);

                if (performedExpectations.Count >= expectations.Length)
                { activeExpectation = false; }

                if (!valid) { continue; }
            }

            if (RevealSlotDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(RevealSlotDelay); }
        }
    }

    /// <summary>
    /// Hook for reveal data per column or row; the column reveal reads only InDirection.y from it,
    /// and the base returns the shared asset for every index.
    /// </summary>
    protected virtual GridRevealData GetRevealData(int index)
    {
        return revealData;
    }

    /// <summary>
    /// Plays one suspense sequence for all scatter expectations of a column or row. First throws
    /// unless at least one entry has scatterExpectation set, and the sequence counts as valid if
    /// any entry is valid.
    /// </summary>
    protected IEnumerator RunScatterExpectations(ExpectationData[] scatterExpectations, int reelIndex, bool resumeSoundtrack = true)
    {
        var scatterSymbol = scatterExpectations.First(e => e.scatterExpectation).symbol;
        var expectationIndex = scatterExpectations.First(e => e.scatterExpectation).LastIndex;

        yield return YieldInstructionUtility.RequestWaitForSeconds(ExpectStartDelay);

        if (!bypassExpectationSoundTrackCalls)
        {
            Singleton<SoundManager>.Instance.StopTrack();
            Singleton<SoundManager>.Instance.PlayTrack((CustomAudioClip)ExpectationSfx);
        }

        PlayExpectationEffect(scatterSymbol, reelIndex);

        bool valid = scatterExpectations.FirstOrDefault(e => e.valid) != null;

        for (int i = 0; i < scatterExpectations.Length; i++)
        {
            for (int j = 0; j < scatterExpectations[i].slotIndexes.Length - 1; j++)
            {
                //Set slots expectation
                slots[scatterExpectations[i].slotIndexes[j]].Expect();
            }
        }

        // Unlike the column path, these waits are not skipped for zero durations; they still pass
        // through the wait utility.
        yield return YieldInstructionUtility.RequestWaitForSeconds(expectationData.GetExpectationDuration(scatterSymbol));

        Singleton<AbstractGameLayout>.Instance.SlotExpectationActions(valid, expectationIndex, reelIndex, scatterSymbol);

        yield return YieldInstructionUtility.RequestWaitForSeconds(expectationData.GetExpectationVfxDuration(scatterSymbol));

        PlayExpectationEndEffect(valid);

        CustomAudioClip audio = valid ? expectationData.onSuccessSfx : expectationData.onFailSfx;

        if (!bypassExpectationSoundTrackCalls)
        {
            Singleton<SoundManager>.Instance.StopTrack();
        }

        Singleton<SoundManager>.Instance.PlaySingle(audio);

        // Holds after the result sound for the data's scatter end delay before the default
        // soundtrack returns.
        yield return YieldInstructionUtility.RequestWaitForSeconds(expectationData.scatterEndDelay);

        if (!bypassExpectationSoundTrackCalls)
        { if (resumeSoundtrack) Singleton<AbstractGameLayout>.Instance.PlayDefaultSoundtrack(); }
    }

    /// <summary>
    /// Hides rows in OutDirection.y order. Each row's coroutine is started without waiting for it,
    /// so rows overlap, staggered only by HideRowDelay.
    /// </summary>
    protected virtual IEnumerator HideSlots_Routine()
    {
        Vector2Int dir = revealData.OutDirection;
        int columnRevealStart = dir.y > 0 ? 0 : bounds.y - 1;

        for (int i = columnRevealStart; i >= 0 && i < bounds.y; i += dir.y)
        {
            StartCoroutine(HideRow_Routine(i));
            if (HideRowDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(HideRowDelay); }
        }

        // Any frame fade still running from the last winlines is stopped before the new symbols
        // are set.
        if (winlineFrameRoutine != null) { StopCoroutine(winlineFrameRoutine); }

        if (revealData.outFinalDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(revealData.outFinalDelay); }
    }

    /// <summary>
    /// Hides the slots of one row in OutDirection.x order, calling OnHide after each and waiting
    /// HideSlotDelay between them.
    /// </summary>
    protected virtual IEnumerator HideRow_Routine(int index)
    {
        Vector2Int dir = revealData.OutDirection;
        int slotHideStart = dir.x > 0 ? index * bounds.x : (index + 1) * bounds.x - 1;

        for (int slotIndex = slotHideStart; slotIndex >= index * bounds.x && slotIndex < (index + 1) * bounds.x; slotIndex += dir.x)
        {
            slots[slotIndex].Hide();
            OnHide(slotIndex);
            if (HideSlotDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(HideSlotDelay); }
        }
    }

    protected virtual void OnReveal(int index) { }

    protected virtual void OnHide(int index) { }

    /// <summary>
    /// Resets animations first and triggers them only after the end of the frame, so a slot that is
    /// already animating restarts cleanly. With resetIgnoredSlots, every slot is reset but only the
    /// listed ones are triggered.
    /// </summary>
    IEnumerator TriggerSlots_Routine(int[] slotIndexes, bool resetIgnoredSlots, bool fullTrigger = true)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slotIndexes.Contains(i) | resetIgnoredSlots)
            {
                slots[i].ResetAnimation();
            }
        }

        yield return YieldInstructionUtility.WaitForEndOfFrame;

        for (int i = 0; i < slots.Count; i++)
        {
            if (slotIndexes.Contains(i))
            {
                if (fullTrigger)
                {
                    slots[i].Trigger();
                }
                else
                {
                    slots[i].TriggerAnimation();
                }
            }
        }
    }

    protected virtual void ExpectedSlotAppear(int slotIndex) { }

    protected virtual void PostRevealExpect(ExpectationData[] expectations, int lastSlotIndex) { }

    /// <summary>
    /// Merges the slot indexes of all winlines without duplicates, keeping first-seen order: lines
    /// [0,1,2] and [2,3] give [0,1,2,3].
    /// </summary>
    protected int[] GetSlotIndexes(WinlineData[] winlines)
    {
        List<int> indexes = new() { };

        for (int i = 0; i < winlines.Length; i++)
        {
            for (int j = 0; j < winlines[i].slotIndexes.Count; j++)
            {
                int index = winlines[i].slotIndexes[j];
                if (!indexes.Contains(index)) { indexes.Add(index); }
            }
        }

        return indexes.ToArray();
    }

    protected virtual void PreWinlineSequenceActions(WinlineData[] winlines, int[] indexes, float totalPrize, bool isBonus, bool firstLoop, bool unfocusOthers) { }
    /// <summary>
    /// The local slots array shadows the grid's slot list; each module animates only the slots of
    /// this one line.
    /// </summary>
    protected virtual void PreWinlineActions(WinlineData winline, int[] indexes, bool isBonus, bool firstLoop, bool unfocusOthers)
    {
        GridSlot[] slots = this.GetGridSlots<GridSlot>(winline.slotIndexes);

        for (int i = 0; i < winlineModules.Length; i++)
        { winlineModules[i].Animate(slots, winline); }
    }
    /// <summary>
    /// Shows frames and prize text for one winline, or for all of them on a collective first loop,
    /// then waits for the rollup and for the interval coroutine.
    /// </summary>
    protected virtual IEnumerator OnRepeatingWinlineLoop(WinlineData[] winlines, int index, float totalPrize, bool isBonus, bool firstLoop, bool unfocusOthers, bool skipBigWin = false)
    {
        WinlineData[] frameWinlines = firstLoop && collectiveWinline ? winlines : new WinlineData[] { winlines[index] };

        for (int i = 0; i < frameWinlines.Length; i++)
        {
            AnimateFrames(GetWinlineFrames(new WinlineData[] { frameWinlines[i] }));
        }

        // Only the first line's symbol is checked: if it is a bonus symbol, the frames play but no
        // text, prize or loop trigger follows.
        if (winlines[0].symbol.IsBonusSymbol())
        {
            yield break;
        }

        yield return YieldInstructionUtility.RequestWaitForSeconds(WinlineTextDelay);

        // A collective first loop shows the total prize cast to int; otherwise it shows the prize
        // of the line at index.
        int sum = collectiveWinline & firstLoop ? (int)totalPrize : winlines[index].prize;

        StartCoroutine(TriggerWinlineText(frameWinlines, firstLoop, sum, 0, skipBigWin));

        // The Animator's Loop trigger fires only from the second line on, so the first line plays
        // the entry animation.
        if (index > 0) { anim.SetTrigger("Loop"); }

        // The interval is waited only when more lines follow: with three lines, indexes 0 and 1
        // wait WinlineInterval and index 2 waits 0.
        float delay = winlines.Length > 1 && index + 1 < winlines.Length ? WinlineInterval : 0;

        winlineMainRoutines[WinlineRepeatSubRoutineIndex] = StartCoroutine(OnRepeatingWinlineLoopCore(delay, unfocusOthers));

        yield return new WaitWhile(() => Singleton<AbstractGameLayout>.Instance.RollupActive);

        yield return winlineMainRoutines[WinlineRepeatSubRoutineIndex];
    }
    protected virtual IEnumerator OnRepeatingWinlineLoopCore(float intervalDelay, bool unfocusOthers)
    {
        if (intervalDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(intervalDelay); }
    }
    protected virtual void PlayWinlineSfx(WinlineData winline, bool firstLoop) { }

    protected virtual void AlignWinlineText(WinlineData[] winlines, bool firstLoop)
    {
        winlinePivot.position = winlineDefaultPosition;
    }

    /// <summary>
    /// Marks prizes that are not whole multiples of 100 (250 gives 50, so the flag is set) so that
    /// AveragePosition clamps the text, aligns the pivot, then starts the prize animation.
    /// </summary>
    protected virtual IEnumerator TriggerWinlineText(WinlineData[] winlines, bool firstLoop, int prize, float delay, bool skipBigWin = false)
    {
        if (prize % 100 != 0) { fractalWinline = true; }

        if (WinlinesAdjustPosition && winlinePivot != null) { AlignWinlineText(winlines, firstLoop); }

        yield return YieldInstructionUtility.RequestWaitForSeconds(delay);

        anim.SetBool("FullSequence", firstLoop);
        anim.SetBool("Active", true);

        // On the full first pass, the prize is added near the end of the Animator's first clip: a
        // 2-second clip adds it after 2 * 0.95 = 1.9 seconds.
        if (firstLoop)
        {
            AnimationClip clip = anim.runtimeAnimatorController.animationClips[0];

            float winlinesClipDurationMultiplier = 0.95f;
            InvokeAlternatives.Invoke(this, clip.length * winlinesClipDurationMultiplier, () =>
            {
                AddCurrentPrize(0, skipBigWin);
            });
        }

        // Writes to the legacy Text when it is assigned and otherwise to the TextMeshPro field, so
        // one of the two must be set.
        if (winlineOutput) { winlineOutput.text = prize.FormatCash(); }
        else { winlineOutputTM.text = prize.FormatCash(); }
    }

    protected IEnumerator TriggerWinlineText(WinlineData winline, bool firstLoop, int prize, float delay)
    {
        return TriggerWinlineText(new WinlineData[] { winline }, firstLoop, prize, delay);
    }

    protected virtual IEnumerator EndWinline_Routine(float firstDelay, float secondDelay)
    {
        yield return null;
    }

    /// <summary>
    /// Splits the delay evenly: 2.0 becomes two waits of 1.0.
    /// </summary>
    protected IEnumerator EndWinline_Routine(float delay)
    {
        return EndWinline_Routine(delay * 0.5f, delay * 0.5f);
    }

    /// <summary>
    /// Averages world positions of the given slots; an empty array gives Vector3.zero because the
    /// divide is skipped.
    /// </summary>
    protected Vector3 AveragePosition(int[] slotIndexes)
    {
        Vector3 position = new();
        for (int i = 0; i < slotIndexes.Length; i++)
        { position += slots[slotIndexes[i]].transform.position; }
        if (slotIndexes.Length > 0) { position /= slotIndexes.Length; }
        return position;
    }

    /// <summary>
    /// Duplicate indexes across lines are counted each time, so slots shared by lines weigh more in
    /// the average.
    /// </summary>
    protected Vector3 AveragePosition(params WinlineData[] winlines)
    {
        List<int> indexes = new();
        for (int i = 0; i < winlines.Length; i++)
        { indexes.AddRange(winlines[i].slotIndexes); }

        Vector3 finalPosition = AveragePosition(indexes.ToArray());

        // Clamping happens only when the last TriggerWinlineText saw a prize that is not a
        // multiple of 100; the flag is cleared either way, so each flag affects one position.
        if (fractalWinline)
        {
            if (finalPosition.x < winlinePositionLimit_Left) { finalPosition = new Vector3(winlinePositionLimit_Left, finalPosition.y, finalPosition.z); }
            else if (finalPosition.x > winlinePositionLimit_Right) { finalPosition = new Vector3(winlinePositionLimit_Right, finalPosition.y, finalPosition.z); }
        }

        fractalWinline = false;

        return finalPosition;
    }

    /// <summary>
    /// Asks each winline slot for its frame piece, passing the line's direction so it can link to
    /// the next slot; pieces that are null or already in the list are left out.
    /// </summary>
    public GridWinlineFrame[] GetWinlineFrames(params WinlineData[] winlines)
    {
        List<GridWinlineFrame> frames = new List<GridWinlineFrame>();

        for (int i = 0; i < winlines.Length; i++)
        {
            for (int j = 0; j < winlines[i].slotIndexes.Count; j++)
            {
                // The last slot of a line has no neighbour, so it gets a zero direction.
                Vector2Int adjacentDir = j + 1 < winlines[i].slotIndexes.Count ? winlines[i].direction : Vector2Int.zero;
                GridWinlineFrame newFrame = this.GetSlots<GridSlot>()[winlines[i].slotIndexes[j]].GetWinlineFrame(winlines[i], adjacentDir);
                if (newFrame == null) { continue; }
                if (!frames.Contains(newFrame)) { frames.Add(newFrame); }
            }
        }

        return frames.ToArray();
    }

    public void AnimateFrames(GridWinlineFrame[] winlineFrames)
    {
        // Drives every frame's alpha from the curve over WinlineFrameDuration, and resets the
        // frames when the curve ends.
        StartCoroutine(CoroutineUtility.CurveRoutine(WinlineFrameDuration, WinlineFrameCurve, (t, v) =>
        {
            for (int i = 0; i < winlineFrames.Length; i++) { winlineFrames[i].SetElementsAlpha(v); }
        },
        () =>
        {
            for (int i = 0; i < winlineFrames.Length; i++) { winlineFrames[i].ResetFrame(); }
        })
        );
    }

    /// <summary>
    /// Plays the round's winlines once, sorted by ComparisonIndex, then schedules the end-of-loop
    /// routine with the repeat delay.
    /// </summary>
    public IEnumerator WinlineFull_Routine()
    {
        WinlineData[] winlines = currentData.winlinesData;

        // When the data holds no winlines, winlines stays null and Winline_Routine ends at once.
        if (currentData.winlinesData != null)
        {
            winlines = currentData.winlinesData.OrderBy(winline => winline.ComparisonIndex).ToArray();
        }

        OnWinlineLoopStart?.Invoke();

        yield return YieldInstructionUtility.RequestWaitForSeconds(WinlinesStartDelay);

        // Stored in the sub-routine slot so InterruptWinlineRoutinesAndModules can stop it if a
        // new reveal starts.
        winlineMainRoutines[WinlineSubRoutineIndex] = StartCoroutine(
                Winline_Routine(winlines,
                currentData.IsBonus,
                currentData.totalPrize,
                true,
                firstWinlineLoop));

        yield return winlineMainRoutines[WinlineSubRoutineIndex];

        float repeatDelay = WinlinesRepeatDelay;

        // The first loop waits longer: a repeat delay of 1.5 with 0.5 extra gives 2.0, split in
        // halves by EndWinline_Routine.
        if (firstWinlineLoop) { repeatDelay += FirstLoopExtraDelay; }

        winlineMainRoutines[WinlineRepeatMainRoutineIndex] = StartCoroutine(EndWinline_Routine(repeatDelay));
    }

    /// <summary>
    /// Triggers the slots of each winline left to right and starts its text loop. On a first loop
    /// the text loops start without waiting and overlap; on later loops each line waits for its
    /// own. A collective first loop shows one shared text after all lines.
    /// </summary>
    public virtual IEnumerator Winline_Routine(WinlineData[] winlines, bool isBonus, float totalPrize, bool unfocusOthers, bool firstLoop, bool skipBigWin = false)
    {
        if (winlines == null) { yield break; }

        List<int> indexes = new List<int>();
        // This first list holds every line's indexes, duplicates included, for
        // PreWinlineSequenceActions; it is rebuilt per line below.
        for (int i = 0; i < winlines.Length; i++) { indexes.AddRange(winlines[i].slotIndexes); }

        PreWinlineSequenceActions(winlines, indexes.ToArray(), totalPrize, isBonus, firstLoop, unfocusOthers);

        for (int i = 0; i < winlines.Length; i++)
        {
            winlineIndex = i;
            WinlineData winline = winlines[i];

            // Sorts the line's slots by column so that triggers run left to right whatever order
            // the data lists them in.
            indexes = (from index in winline.slotIndexes orderby this.GetCoords(index).x select index).ToList();

            PreWinlineActions(winline, indexes.ToArray(), isBonus, firstLoop, unfocusOthers);
            PlayWinlineSfx(winline, firstLoop);

            for (int j = 0; j < indexes.Count; j++)
            {
                var gridSlot = slots[indexes[j]] as GridSlot;

                gridSlot.Trigger();
                OnGridSlotTriggered(gridSlot);
                // A collective first loop triggers all slots at once; otherwise WinlineSlotsDelay
                // separates slots, with no wait after the last.
                if (!(collectiveWinline & firstLoop))
                {
                    if (j + 1 < indexes.Count && WinlineSlotsDelay > 0) { yield return YieldInstructionUtility.RequestWaitForSeconds(WinlineSlotsDelay); }
                }
            }

            OnPostGridSlotsTriggered(winline);

            if (!(collectiveWinline & firstLoop))
            {
                winlineMainRoutines[WinlineRepeatMainRoutineIndex] = StartCoroutine(OnRepeatingWinlineLoop(winlines, i, totalPrize, isBonus, firstLoop, unfocusOthers, skipBigWin));
                if (!firstLoop) { yield return winlineMainRoutines[WinlineRepeatMainRoutineIndex]; }
            }
        }

        if (collectiveWinline & firstLoop)
        {
            winlineMainRoutines[WinlineRepeatMainRoutineIndex] = StartCoroutine(OnRepeatingWinlineLoop(winlines, 0, totalPrize, isBonus, firstLoop, unfocusOthers, skipBigWin));
            yield return winlineMainRoutines[WinlineRepeatMainRoutineIndex];
        }
    }

    protected virtual void OnGridSlotTriggered(GridSlot gridSlot) { }
    protected virtual void OnPostGridSlotsTriggered(WinlineData winline) { }

    /// <summary>
    /// Runs the current winlines a single time as a non-first loop, then stops all winline routines
    /// and hides the prize text by clearing Active.
    /// </summary>
    public virtual IEnumerator ExecuteCurrentWinlinesOnce()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(WinlinesStartDelay);
        CallWinlineRoutineWhileExecuteWinlineOnce();
        yield return winlineMainRoutines[WinlineSubRoutineIndex];
        yield return YieldInstructionUtility.RequestWaitForSeconds(WinlinesRepeatDelay);

        InterruptWinlineRoutinesAndModules();
        anim.SetBool("Active", false);
    }

    protected virtual void CallWinlineRoutineWhileExecuteWinlineOnce()
    {
        winlineMainRoutines[WinlineSubRoutineIndex] = StartCoroutine(Winline_Routine(currentData.winlinesData, currentData.IsBonus, currentData.totalPrize, true, false));
    }

    /// <summary>
    /// Hooks for subclass features; the base versions only wait one frame, so Reveal_Routine passes
    /// through them.
    /// </summary>
    protected virtual IEnumerator ExpandGrid_Routine() { yield return null; }

    protected virtual bool CheckIfGridWillExpandNextRound() { return false; }

    public virtual IEnumerator PlayInstantWin() { yield return null; }
    public virtual IEnumerator PlayPickEvent() { yield return null; }
    protected virtual IEnumerator PlayMovingElement() { yield return null; }
    protected virtual IEnumerator PlayCollectables() { yield return null; }
    public virtual IEnumerator PlaySubstitution(SubstitutionData data) { yield return null; }

    /// <summary>
    /// Resets the bonus effect handler and clears the landed coordinates that each expectation
    /// handler has recorded, so the new round's checks start empty.
    /// </summary>
    public override void SetCurrentData<GridData>(GridData data)
    {
        base.SetCurrentData(data);

        bonusEffectHandler?.ForceReset();
        foreach (var handler in expectationSymbolsHandlerDict)
        {
            handler.Value.ClearSymbolsCoord();
        }
    }

    public virtual void AddCurrentPrize(int comingFrom, bool skipBigWin = false)
    {
        // Collective grids add the whole total; others add the prize of the line at winlineIndex
        // in ComparisonIndex order. The controller singleton must be a GameController.
        int prize = collectiveWinline ? currentData.totalPrize : currentData.winlinesData.OrderBy(winline => winline.ComparisonIndex).ToArray()[winlineIndex].prize;

        (Singleton<AbstractGameController>.Instance as GameController).AddToWinOutputs(prize, true, comingFrom, skipBigWin);
    }

    /// <summary>
    /// Focus uses the merged, de-duplicated slot indexes of all the given lines.
    /// </summary>
    public void SetSymbolsFocused(WinlineData[] winlines, bool useTransition = true)
    {
        this.SetSymbolsFocused(GetSlotIndexes(winlines), useTransition);
    }

    /// <summary>
    /// Animations are restarted on the next end of frame rather than in this call.
    /// </summary>
    public virtual void TriggerSlots(int[] slotIndexes, bool resetIgnoredSlots = false, bool fullTrigger = true)
    {
        StartCoroutine(TriggerSlots_Routine(slotIndexes, resetIgnoredSlots, fullTrigger));
    }

    public void TriggerSlots(WinlineData[] winlines, bool resetIgnoredSlots = false, bool fullTrigger = true)
    {
        TriggerSlots(GetSlotIndexes(winlines), resetIgnoredSlots, fullTrigger);
    }
    public void TriggerSlots(bool resetIgnoredSlots = false, bool fullTrigger = true)
    {
        TriggerSlots(this.GetSlotIndexes(), resetIgnoredSlots, fullTrigger);
    }
    /// <summary>
    /// Records where an expectation symbol landed, for later winline checks by its handler, and
    /// passes every landed slot to the bonus effect handler.
    /// </summary>
    public virtual void OnSymbolLandedOnGrid(GridSlot slot, bool expectationEnd)
    {
        var slotSymbol = slot.Symbol;

        if (expectationSymbolsHandlerDict.ContainsKey(slotSymbol))
        {
            expectationSymbolsHandlerDict[slotSymbol].AddSymbolCoord(slot.GetCoords());
        }

        bonusEffectHandler?.Execute(slot);
    }

    protected virtual void PlayExpectationEffect(SymbolType symbol, int columnRevealIndex) { }
    protected virtual void PlayExpectationEndEffect(bool validExpectation) { }

    /// <summary>
    /// Returns true as soon as any handler reports a winline. Each handler is asked about every
    /// slot that holds any expectation symbol, not only its own symbol.
    /// </summary>
    protected virtual bool AnyExpecSymbolsWinline(Vector2Int[] winlineDirections, int sequenceNeededToValidate)
    {
        if (expectationSymbolsHandlerDict.Count == 0)
        {
            return false;
        }

        var slotsWithSymbol = GetSlotsWithExpectationsSymbols();

        if (slotsWithSymbol.Count == 0)
        {
            return false;
        }

        foreach (KeyValuePair<SymbolType, ExpectationSymbolHandler> handler in expectationSymbolsHandlerDict)
        {
            for (var i = 0; i < slotsWithSymbol.Count; i++)
            {
                var currentSlot = slotsWithSymbol[i];

                if (expectationSymbolsHandlerDict.ContainsKey(currentSlot.Symbol))
                {
                    var slotCoord = currentSlot.GetCoords();

                    if (handler.Value.IsFormingWinline(slotCoord, winlineDirections, bounds, sequenceNeededToValidate))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks one symbol only: its handler is asked about each slot showing that symbol. A symbol
    /// with no registered handler logs an error and counts as no winline.
    /// </summary>
    protected virtual bool ExpecSymbolsWinline(Vector2Int[] winlineDirections, int sequenceNeededToValidate, SymbolType expecSymbolType)
    {
        if (!expectationSymbolsHandlerDict.ContainsKey(expecSymbolType))
        {
            Debug.LogError("The symbol passed isn't defined as a expectation Symbol");
            return false;
        }

        var symbolSlots = this.GetSlotsWithSymbol<GridSlot>(expecSymbolType);

        if (symbolSlots.Count == 0)
        { return false; }

        var handler = expectationSymbolsHandlerDict[expecSymbolType];

        for (var i = 0; i < symbolSlots.Count; i++)
        {
            var subSlot = symbolSlots[i];
            var slotCoord = subSlot.GetCoords();

            if (handler.IsFormingWinline(slotCoord, winlineDirections, bounds, sequenceNeededToValidate))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Slots are grouped by handler in dictionary order, with grid order inside each group.
    /// </summary>
    protected virtual List<GridSlot> GetSlotsWithExpectationsSymbols()
    {
        List<GridSlot> slotsWithSymbol = new();
        foreach (KeyValuePair<SymbolType, ExpectationSymbolHandler> handler in expectationSymbolsHandlerDict)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].Symbol == handler.Key)
                {
                    slotsWithSymbol.Add(slots[i] as GridSlot);
                }
            }
        }

        return slotsWithSymbol;
    }

    /// <summary>
    /// Throws if winlineTarget is not assigned.
    /// </summary>
    public Vector3 GetTargetWinlinePosition() => winlineTarget.position;
}
