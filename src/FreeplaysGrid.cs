/*
 * Splits one prize amount into a shuffled series of prebuilt 3x3 free plays, can merge them down
 * toward a maximum count, and then shows them one at a time through the inherited reveal and
 * winline routines. GeneratePlays has to run before FreePlays_Routine, because the routine, the
 * counters and TotalPrize all read currentPlays. playIndex is the shared cursor: it picks the
 * reveal sound, skips the hide on the first play, drives the plays-left counter and selects the
 * play AddToFpSum reads. previousPrizeSum and currentPrizeSum are the start and end of the next
 * win rollup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using SlotsGame.SharedResources;

public abstract class FreeplaysGrid : GameGrid
{
    #region Var

    [Header("Freeplays")]
    [SerializeField] private float startDelay;
    /// <summary>
    /// Waited by FreeplaysStart_Routine, between that reset and the first reveal.
    /// </summary>
    [SerializeField] private float firstPlayDelay;
    /// <summary>
    /// Pause used between plays by OnFreeplayEnd_Routine and as the whole of EndWinline_Routine.
    /// </summary>
    [SerializeField] private float playsInterval;
    [SerializeField, Tooltip("Min value triggers when last play has no winlines, max value triggers when it does")] private RangedFloat playsEndDelay;
    
    [Header("Plays Text")]
    [SerializeField] private float rollupDuration;
    [SerializeField] private AnimationCurve rollupCurve;
    [SerializeField] private CustomAudioClip playsDecreaseSfx;
    [SerializeField] protected CustomAudioClip playsIncreaseSfx;
    [SerializeField] private CustomAudioClip lastPlaySfx;

    [Header("Plays Compression")] 
    [SerializeField] protected bool compressPlays;
    /// <summary>
    /// GetPlays pads with prize-less dummy plays up to minPlays; maxPlays is the target of
    /// OptimizePlays, which only runs when compressPlays is set.
    /// </summary>
    [SerializeField] protected int minPlays;
    [SerializeField] protected int maxPlays;

    [Header("Runtime")]
    [SerializeField] protected int playIndex;
    [SerializeField] protected float previousPrizeSum;
    [SerializeField] protected float currentPrizeSum;

    [Header("Rollup")]
    [SerializeField] private CustomAudioClip rollupLoop_sfx;
    [SerializeField] private CustomAudioClip rollupEnd_sfx;

    /// <summary>
    /// Handle of the looping rollup sound, kept so FinishRollup can stop it.
    /// </summary>
    protected AudioPoolObject rollupSfxPoolObject;

    protected abstract void SetPlaysOutput(int value);
    protected abstract void SetWinOutput(int value);
    
    /// <summary>
    /// Extra types AssembleData keeps out of its filler pool; AssembleDummyData and GetPlays do not
    /// use them.
    /// </summary>
    protected virtual SymbolType[] IgnoredPlayTypes => new SymbolType[] { };
    public virtual bool bypassDefaultGameRecall => false;

    /// <summary>
    /// Sums every play's totalPrize, which includes winlines merged in by AddWinline.
    /// </summary>
    public virtual int TotalPrize 
    { 
        get 
        { 
            int sum = 0;
            for(int i = 0; i < CurrentPlays.Length; i++)
            {
                sum += CurrentPlays[i].totalPrize;
            }
            return sum;
        }
    }

    protected GridData[] currentPlays { get; set; }
    public GridData[] CurrentPlays => currentPlays;

    #endregion

    #region Unity & GameGrid Methods

    protected override void Awake()
    {
        base.Awake();
        OnRevealSymbolsInStartedEvent += OnRevealSymbolsIn;
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnRevealSymbolsInStartedEvent -= OnRevealSymbolsIn;
    }

    protected override void Start()
    {
        base.Start();
        // Symbols start focused but hidden, so nothing shows before the first play is revealed.
        this.SetSymbolsFocused(true);
	    this.SetSymbolsVisible(false);
    }

    protected virtual void OnRevealSymbolsIn()
    {
        // Counts the plays after the current one: for 3 plays at playIndex 2 that is 3 - 2 - 1 =
        // 0, so the last-play sound plays instead of the decrease sound.
        var sfx = CurrentPlays.Length - playIndex - 1 > 0 ? playsDecreaseSfx : lastPlaySfx;
        sfx?.Play();
    }
    
    protected override void OnRevealSymbolsOut()
    {
        // On the first play no symbols have been shown yet, so the base refocus of all slots is
        // skipped.
        if (playIndex == 0) return;
        base.OnRevealSymbolsOut();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Greedy split: each pass takes the first paytable element, in paytable order, whose prize
    /// fits the remainder and whose type is neither a bonus symbol nor wild, and makes a
    /// one-winline play from it. For prize 100 and a paytable listing 100, 50, 20, the first pass
    /// drops 100, takes 50, and the second pass takes 50, giving two plays.
    /// </summary>
    protected virtual GridData[] GetPlays(int prize)
    {
        var leftOverPrize = prize;

        var ignoredTypes =
            new List<SymbolType>(PulltabsUtility.BonusSymbols) { SymbolType.wild };

        var datas = new List<GridData>();

        var prizeTable = AbstractGameController.Instance.CurrentPaytable;

        while (leftOverPrize > 0)
        {               
            var elements = prizeTable.Elements.Where(p => p.prize <= leftOverPrize && !ignoredTypes.Contains(p.type)).ToArray();
            // The remainder is below every allowed prize; the plays built so far come back
            // unpadded and unshuffled, and their prizes sum to less than the requested amount.
            if (elements.Length == 0)
            {
                Debug.LogError($"Could not solve prize {prize} ({leftOverPrize * 0.01f}/{prize})");
                return datas.ToArray();
            }
            
            //Avoid trash play
            if (datas.Count == 0)
            {
                // Only for the first play, an element equal to the whole remainder is dropped when
                // a smaller one exists, so the prize is spread over at least two plays where the
                // paytable allows.
                var nonTrashElements = elements.Where(p => p.prize < leftOverPrize).ToArray();
                if (nonTrashElements.Length > 0)
                    elements = nonTrashElements;
            }
            
            var element = elements.First();
            // A wildIndex of -1 places no wild, so the winline lands on cells 0, 1 and 2.
            datas.Add(AssembleData(element.type, -1, element.prize));
            
            leftOverPrize -= element.prize;
        }

        // Also runs when prize is zero or negative, giving only dummy plays; with minPlays 0 the
        // result is empty.
        while(datas.Count < minPlays)
            datas.Add(AssembleDummyData(-1));

        // Sorting by a random key shuffles winning and dummy plays together.
        return datas.OrderBy(d => UnityEngine.Random.Range(0f, 1f)).ToArray();
    }
    
    /// <summary>
    /// Builds a nine-cell result with one horizontal winline of rewardSymbol across the row holding
    /// wildIndex, or row 0 when wildIndex is negative. Filler cells draw from the symbols left
    /// after dropping bonus symbols, wild, excludedTypes and IgnoredPlayTypes.
    /// </summary>
    protected GridData AssembleData(SymbolType rewardSymbol, int wildIndex, int prize, params SymbolType[] excludedTypes)
    {
        var gridData = new GridData();
        var availableSymbols = new List<SymbolType>();
        var symbolTypeCount = Enum.GetNames(typeof(SymbolType)).Length;
        var ignoredTypes =
                new List<SymbolType>(PulltabsUtility.BonusSymbols) { SymbolType.wild };
            
        ignoredTypes.AddRange(excludedTypes);
        ignoredTypes.AddRange(IgnoredPlayTypes);
        
        for (var i = 0; i < symbolTypeCount; i++)
        {
            if (!ignoredTypes.Contains((SymbolType)i))
                availableSymbols.Add((SymbolType)i);
        }

        var symbols = new SymbolType[9];

        var winIndexes = new List<int>();
        
        // Integer division rounds wildIndex down to its row start: with bounds.x 3, index 5 gives
        // 5 / 3 * 3 = 3, so the winline covers cells 3, 4 and 5.
        var firstWinlineIndex = wildIndex < bounds.x ? 0 : wildIndex / bounds.x * bounds.x;

        for (var i = 0; i < 3; i++)
            winIndexes.Add(firstWinlineIndex + i);

        var winlineData = new WinlineData
        {
            direction = Vector2Int.right,
            symbol = rewardSymbol,
            prize = prize,
            slotIndexes = winIndexes
        };

        gridData.winlinesData = new[] { winlineData };

        for (var i = 0; i < symbols.Length; i++)
        {
            if (i == wildIndex) symbols[i] = SymbolType.wild;
            else if (winIndexes.Contains(i)) symbols[i] = rewardSymbol;
            else
            {
                symbols[i] = availableSymbols[UnityEngine.Random.Range(0, availableSymbols.Count)];
                // Each filler leaves the pool once used, so no two filler cells match; a filler
                // can still equal rewardSymbol unless that type is excluded.
                availableSymbols.Remove(symbols[i]);
            }
        }

        gridData.symbols = symbols;
        gridData.totalPrize = prize;

        gridData.expectationsData = new ExpectationData[0];

        return gridData;
    }
    
    /// <summary>
    /// Builds a losing result: no winlines, totalPrize 0, nine distinct non-bonus, non-wild
    /// symbols, plus a wild at wildIndex when it is in range.
    /// </summary>
    protected GridData AssembleDummyData(int wildIndex)
    {
        var gridData = new GridData();
        var availableSymbols = new List<SymbolType>();
        var symbolTypeCount = Enum.GetNames(typeof(SymbolType)).Length;
        var ignoredTypes =
            new List<SymbolType>(PulltabsUtility.BonusSymbols) { SymbolType.wild };
            
        for (var i = 0; i < symbolTypeCount; i++)
        {
            if (!ignoredTypes.Contains((SymbolType)i))
                availableSymbols.Add((SymbolType)i);
        }

        Debug.Log($"Got to {availableSymbols.Count} available symbols");

        var symbols = new SymbolType[9];

        for (var i = 0; i < symbols.Length; i++)
        {
            if (i == wildIndex)
                symbols[i] = SymbolType.wild;
            else if (availableSymbols.Count == 0)
            {
                Debug.LogError("No symbols available!");
                symbols[i] = SymbolType.freeplays;
            }
            else
            {
                symbols[i] = availableSymbols[UnityEngine.Random.Range(0, availableSymbols.Count)];
                availableSymbols.Remove(symbols[i]);
            }
        }

        gridData.symbols = symbols;
        gridData.totalPrize = 0;

        gridData.expectationsData = new ExpectationData[0];
        gridData.winlinesData = new WinlineData[] { };

        return gridData;
    }

    /// <summary>
    /// Shrinks the list toward playsMax in place: prize-less plays are removed first, then the last
    /// play's first winline is moved onto the play with the fewest free directions and the last
    /// play is dropped. It stops when no play has a free direction or after six merges. Plays from
    /// this class's GetPlays hold no wild, so for them only removing empty plays takes effect.
    /// </summary>
    private void OptimizePlays(ref GridData[] playsRaw, int playsMax)
    {
        var plays = playsRaw.ToList();

        var mergedPlays = 0;
        
        while (plays.Count > playsMax)
        {
            var emptyPlay = plays.FirstOrDefault(p => p.winlinesData.Length == 0);

            if (emptyPlay != null)
                plays.Remove(emptyPlay);
            else
            {
                var playsWithVacantDirections = plays.Where(p => GetVacantWinlineDirections(p).Length > 0).ToArray();

                if (playsWithVacantDirections.Length == 0)
                {
                    Debug.Log("Impossible to condense plays further");
                    break;
                }

                var dataToDistribute = plays.Last();
                var winlineToDistribute = dataToDistribute.winlinesData.First();
                var targetData = playsWithVacantDirections.OrderBy(p => GetVacantWinlineDirections(p).Length).First();

                AddWinline(targetData, winlineToDistribute.symbol, winlineToDistribute.prize, GetVacantWinlineDirections(targetData).First());

                plays.Remove(dataToDistribute);

                mergedPlays++;
                
                if(mergedPlays > 5)
                    break;
            }
        }

        playsRaw = plays.ToArray();
    }

    /// <summary>
    /// Draws a full line through the play's wild: walks back from the wild until it leaves the
    /// grid, steps back inside, then collects indexes forward until past bounds.x - 1 on either
    /// axis. For direction right and a wild at (1, 2) on a 3-wide grid this collects (0, 2), (1, 2)
    /// and (2, 2).
    /// </summary>
    private void AddWinline(GridData data, SymbolType symbol, int prize, Vector2Int direction)
    {
        // A zero step would never leave the grid, so both walks would loop forever.
        if (direction == Vector2Int.zero)
        {
            Debug.Log("Winline direction is zero, interrupting.");
            return;
        }
        
        var symbols = data.symbols.ToList();
        var wildIndex = symbols.IndexOf(SymbolType.wild);
        var wildCoords = this.GetCoords(wildIndex);
        var maxSymbolIndex = bounds.x - 1;
        
        var lineSlot = wildCoords;
        while (lineSlot.x >= 0 && lineSlot.y >= 0)
        {
            lineSlot -= direction;
        }
        lineSlot += direction;

        var lineIndexes = new List<int>();
        while (lineSlot.x <= maxSymbolIndex && lineSlot.y <= maxSymbolIndex)
        {
            lineIndexes.Add(this.GetIndex(lineSlot));
            lineSlot += direction;
        }

        var newWinlines = new List<WinlineData>(data.winlinesData)
        {
            new WinlineData
            {
                slotIndexes = lineIndexes,
                direction = new Vector2Int(direction.x, direction.y * -1),
                prize = prize,
                symbol = symbol
            }
        };
        data.winlinesData = newWinlines.ToArray();

        data.totalPrize += prize;
        
        for (var i = 0; i < lineIndexes.Count; i++)
        {
            // The wild cell stays wild; every other cell on the line takes the winline symbol.
            if(lineIndexes[i] != wildIndex)
                symbols[lineIndexes[i]] = symbol;
        }
        data.symbols = symbols.ToArray();
    }

    /// <summary>
    /// Returns which of right and up still lack a winline; plays without a wild get none. A play
    /// from AssembleData stores right, unchanged by the y negation, so only up remains.
    /// </summary>
    private Vector2Int[] GetVacantWinlineDirections(GridData data)
    {
        List<Vector2Int> directions = new List<Vector2Int>
        {
            Vector2Int.right,
            Vector2Int.up
        };

        if (!data.symbols.Contains(SymbolType.wild))
            return new Vector2Int[0];
        
        for (var i = 0; i < data.winlinesData.Length; i++)
        {
            var dir = data.winlinesData[i].direction;
            dir.y *= -1;
            directions.Remove(dir);
        }

        return directions.ToArray();
    }
    
    protected override IEnumerator HideSlots_Routine()
    {
        // On every play, the counter shows the plays left after this one (5 plays shows 4).
        // On the first play the hide is skipped.
        SetPlaysOutput(GetPlaysAmount(playIndex) - 1);
        
        if (playIndex == 0)
        {
            yield break;
        }
        
        yield return StartCoroutine(base.HideSlots_Routine());
    }
    
    protected override IEnumerator HideRow_Routine(int index)
    {
        // The out sound plays once, when the last row starts hiding.
        if (index == bounds.y - 1) revealData.outSfx?.Play();
        
        yield return base.HideRow_Routine(index);
    }
    
    protected override void OnReveal(int index) { }

    /// <summary>
    /// Stored in the winline routine slot that FreePlays_Routine yields on, so the play loop waits
    /// for the winline display.
    /// </summary>
    protected override void EndReveal()
    {
        winlineMainRoutines[WinlineMainRoutineIndex] = StartCoroutine(DelayedEndReveal());
    }
    
    protected virtual IEnumerator DelayedEndReveal()
    {
        // Plays without winlines finish here at once.
        if (CurrentData.winlinesData != null && CurrentData.winlinesData.Length == 0)
        {
            yield break;
        }

        firstWinlineLoop = true;
        
        var elementCoroutine = StartCoroutine(WinlineFull_Routine());
        winlineMainRoutines[WinlineMainRoutineIndex] = elementCoroutine;

        yield return elementCoroutine;
    }

    #endregion

    #region Freeplays Methods

    protected virtual IEnumerator FreeplaysIntro_Routine()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(startDelay);
    }

    protected virtual IEnumerator FreeplaysStart_Routine()
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(firstPlayDelay);
    }

    protected virtual void OnFreeplaysPlayStart(int index)
    {
    }
    
    /// <summary>
    /// Ignores both delay arguments and only waits playsInterval.
    /// </summary>
    protected override IEnumerator EndWinline_Routine(float firstDelay, float secondDelay)
    {
        yield return YieldInstructionUtility.RequestWaitForSeconds(playsInterval);
    }
    
    /// <summary>
    /// Returns the final play count after any compression.
    /// </summary>
    public int GeneratePlays(int prize)
    {
        var plays = GetPlays(prize);
        if (compressPlays)
            OptimizePlays(ref plays, maxPlays);
        currentPlays = plays;
        return currentPlays.Length;
    }

    public virtual IEnumerator FreePlays_Routine()
    {
        SetPlaysOutput(GetPlaysAmount(0));
        SetWinOutput(0);

        yield return StartCoroutine(FreeplaysIntro_Routine());

        playIndex = 0;
        currentPrizeSum = 0;
        previousPrizeSum = 0;

        yield return StartCoroutine(FreeplaysStart_Routine());

        // Reset again so a FreeplaysStart_Routine override cannot leave playIndex moved.
        playIndex = 0;
        
        while (playIndex < CurrentPlays.Length)
        {
            SetCurrentData(currentPlays[playIndex]);
            OnFreeplaysPlayStart(playIndex);
            yield return StartCoroutine(Reveal_Routine());

            yield return YieldInstructionUtility.WaitForEndOfFrame;
            yield return winlineMainRoutines[WinlineMainRoutineIndex];
            yield return StartCoroutine(OnFreeplayEnd_Routine());
            playIndex++;
        }
        
        if (CurrentPlays.Last().winlinesData != null)
        {
            var lastPlayWon = CurrentPlays.Last().winlinesData.Length > 0;
            // Passes 1 to playsEndDelay.Lerp when the last play has winlines and 0 when it has
            // none.
            yield return YieldInstructionUtility.RequestWaitForSeconds(playsEndDelay.Lerp(lastPlayWon ? 1 : 0));
        }
    }
    
    protected virtual IEnumerator OnFreeplayEnd_Routine()
    {
        // Waits only between plays; after the last one FreePlays_Routine uses playsEndDelay.
        if(playIndex + 1 < CurrentPlays.Length)
            yield return YieldInstructionUtility.RequestWaitForSeconds(playsInterval);
    }

    public virtual void AddToFpSum()
    {
        // Uses the inherited winlineIndex, so it must be called while that index points into the
        // current play's winlines.
        currentPrizeSum += currentPlays[playIndex].winlinesData[winlineIndex].prize;
    }

    public virtual void AnimateWinOutput()
    {
        AnimateWinOutputRaw(rollupDuration);
    }

    /// <summary>
    /// Rolls the win output from previousPrizeSum to currentPrizeSum with the curve value as blend:
    /// from 100 to 250 a value of 0.5 shows 175. The int cast drops fractions.
    /// </summary>
    public void AnimateWinOutputRaw(float duration)
    {
        rollupSfxPoolObject = SoundManager.Instance.PlayTimeline(rollupLoop_sfx, EAudioType.SFX);

        StartCoroutine(CoroutineUtility.CurveRoutine(duration, rollupCurve, (t, v) =>
        {
            SetWinOutput((int)Mathf.Lerp(previousPrizeSum, currentPrizeSum, v));
        }, 
            FinishRollup
        ));
    }

    private void FinishRollup()
    {
        // The next rollup then starts from the amount just shown.
        previousPrizeSum = currentPrizeSum;
        SoundManager.Instance.StopSource(rollupSfxPoolObject);
        rollupEnd_sfx.Play();
    }
    
    /// <summary>
    /// Plays left counting the given one: with 5 plays, index 0 gives 5 and index 4 gives 1.
    /// </summary>
    public virtual int GetPlaysAmount(int playIndex)
    {
        return currentPlays.Length - playIndex;
    }

    #endregion
    
    #region Callback Methods

    public override void OnSymbolLandedOnGrid(GridSlot slot, bool expectationEnd)
    {
        base.OnSymbolLandedOnGrid(slot, expectationEnd);
        
        revealData.inSfx.Play();
    }
    
    #endregion
}
