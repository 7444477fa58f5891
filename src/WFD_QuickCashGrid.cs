/*
 * Drives a five-column grid of cash symbols for a bonus round. Start splits the serialized symbol
 * list into columns and measures row heights, and SetGridToLastSpin or ResetSymbols lay out a
 * static grid. OnRevealStart runs StartReveal_Routine for the play at CurrentPlayIndex. The
 * routine gives each cell its type and prize, drops hidden symbols into place with DOTween, and
 * zaps multiplier values onto linked coins. It then waits for the controller's SetWinningAmount
 * callback before restacking columns and clearing labels. Cells are addressed row-major, as column
 * + row * column count, in both the play data and the symbol list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using _Core._Scripts;
using Games.WFD2._Scripts;
using UnityEngine;
using UnityEngine.Serialization;

public class WFD_QuickCashGrid : WFD_Grid
{
    [SerializeField] private WFD_QuickCashController bonusController;
    [SerializeField] protected WFD_ModularGrid modularGrid;
    [SerializeField] private List<WFD_QuickCashSymbol> wFD_QuickCashSymbols = new();

    /// <summary>
    /// One list per column, each ordered top row first; the reveal replaces these lists with
    /// restacked ones.
    /// </summary>
    private readonly List<List<WFD_QuickCashSymbol>> groupedSymbols = new();
    /// <summary>
    /// Tweens started by the reveal; SetGridToLastSpin kills them and Configure drops them from the
    /// list.
    /// </summary>
    private readonly List<Tweener> spinTweeners = new();
    /// <summary>
    /// Symbols given a positive prize in the current reveal; whether any exist decides if the zap
    /// and payout steps run.
    /// </summary>
    private readonly List<WFD_QuickCashSymbol> valuedSymbols = new();
    /// <summary>
    /// World y of each column's top symbol, captured in Start and used as the anchor when columns
    /// are restacked.
    /// </summary>
    private readonly List<float> topSymbolYs = new();
    [SerializeField] protected float moveDuration;
    [SerializeField] private CustomAudioClip multiplierZap;

    [SerializeField] private float MOVE_DISTANCE = 220f;
    [SerializeField] private float[] TARGETS_Ys = { 220f, 0f, -220f };
    [SerializeField] private List<GameObject> zaps;
    private Coroutine startRevealCO;
    protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(BonusBase));
    public bool IsSpinning { get; set; }
    public int CurrentPlayIndex { get; set; }

    protected override void Start()
    {
        // Initialize symbol 
        for (var i = 0; i < 5; i++) groupedSymbols.Add(new List<WFD_QuickCashSymbol>());

        // The list is row-major, so i % 5 picks the column: entry 7 lands in column 2 as its
        // second row.
        for (var i = 0; i < wFD_QuickCashSymbols.Count; i++)
        {
            var columnIndex = i % 5;
            groupedSymbols[columnIndex].Add(wFD_QuickCashSymbols[i]);
        }


        // Row targets come from the first column's scene positions; with y values 220 and 0, the
        // spacing becomes 220. Having too few symbols falls back to the defaults.
        if (groupedSymbols.Count > 0 && groupedSymbols[0].Count >= 3)
        {
            TARGETS_Ys = new float[3];
            for (var i = 0; i < 3; i++) TARGETS_Ys[i] = groupedSymbols[0][i].transform.position.y;

            MOVE_DISTANCE = Mathf.Abs(TARGETS_Ys[0] - TARGETS_Ys[1]);
        }
        else
        {
            TARGETS_Ys = new[] { 220f, 0f, -220f };
            MOVE_DISTANCE = 220f;
        }

        // Every column needs at least one symbol here, since its first entry is read.
        for (var i = 0; i < groupedSymbols.Count; i++)
        {
            var symbolColumns = groupedSymbols[i];
            topSymbolYs.Add(symbolColumns[0].transform.position.y);
        }
    }

    /// <summary>
    /// Forgets stored tweens and sets every symbol to gold with no amount, which also hides its
    /// label after the symbol's one-second delay.
    /// </summary>
    public void Configure()
    {
        spinTweeners?.Clear();

        foreach (var symbol in wFD_QuickCashSymbols)
            symbol.SetSymbolData(SymbolType.GOLD);
    }

    public void ResetSymbols()
    {
        // Each column must hold no more rows than TARGETS_Ys has entries, since row j is placed at
        // TARGETS_Ys[j] with z set to 1.
        for (var i = 0; i < groupedSymbols.Count; i++)
        {
            var symbolColumns = groupedSymbols[i];
            for (var j = 0; j < symbolColumns.Count; j++)
            {
                var symbol = symbolColumns[j];
                symbol.SetSymbolData(SymbolType.GOLD);
                symbol.transform.position = new Vector3(
                    symbol.transform.position.x,
                    TARGETS_Ys[j],
                    1
                );
                symbol.ResetSpine();
            }
        }
    }

    public void ResetMultiplierZaps()
    {
        foreach (var zap in zaps)
        {
            zap.transform.position = Vector3.zero;
            zap.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Requires at least one play in data, since the last one is read; running tweens are killed
    /// first so they cannot move symbols after the snap.
    /// </summary>
    public void SetGridToLastSpin(WFD_FreeplaysData data)
    {
        if (spinTweeners != null)
            foreach (var tweener in spinTweeners)
                tweener.Kill();
        valuedSymbols?.Clear();
        spinTweeners?.Clear();

        AbstractGridData playData = data.plays[data.PlaysCount - 1];
        for (var c = 0; c < groupedSymbols.Count; c++)
        {
            var symbolColumns = groupedSymbols[c];
            for (var r = 0; r < symbolColumns.Count; r++)
            {
                // With five columns, column 3 row 2 reads symbols[13].
                var index = c + r * groupedSymbols.Count;
                var symbolType = playData.symbols[index];
                var symbol = symbolColumns[r];
                symbol.SetSymbolData(symbolType);
                symbol.transform.position = new Vector3(
                    symbol.transform.position.x,
                    TARGETS_Ys[r],
                    1
                );
            }
        }
    }

    public void OnRevealStart()
    {
        logger.PLAYER_DEBUG(GameLogCategory.UI, "CURRENT PLAY INDEX ", CurrentPlayIndex);
        logger.PLAYER_DEBUG(GameLogCategory.UI, "PLAY LEN ", bonusController.FreeplaysData.plays.Length);

        // IsSpinning is only cleared here, by the routine's completion callback; setting it true
        // is left to callers.
        var playData = bonusController.FreeplaysData.plays[CurrentPlayIndex];

        startRevealCO = StartCoroutine(StartReveal_Routine(playData, () => { IsSpinning = false; }));
    }

    public void StopRevealCoroutine()
    {
        if (startRevealCO != null)
            StopCoroutine(startRevealCO);
    }

    /// <summary>
    /// Each linked prize is walked over the whole grid, so with several prizes, later ones can
    /// reassign the same cells; zapMap keeps a gold multiplier symbol from being set up twice.
    /// </summary>
    private IEnumerator StartReveal_Routine(AbstractGridData data, Action onComplete = null)
    {
        logger.PLAYER_DEBUG(GameLogCategory.UI, "StartReveal_Routine", bonusController.FreeplaysData.plays.Length);
        valuedSymbols.Clear();
        var hiddenRowsPerColumn = new Dictionary<int, List<int>>();
        bool mulitply = false;
        List<WFD_QuickCashSymbol> multipliedSymbols =new List<WFD_QuickCashSymbol>();
        Dictionary<WFD_QuickCashSymbol, List<WFD_QuickCashSymbol>> zapMap = new Dictionary<WFD_QuickCashSymbol, List<WFD_QuickCashSymbol>>();
        // Without linked prizes, every symbol is shown with no amount and nothing is paid.
        if (bonusController.LinkedPrizes != null)
            foreach (var linkedPrize in bonusController.LinkedPrizes)
            for (var c = 0; c < groupedSymbols.Count; c++)
            {
                hiddenRowsPerColumn[c] = new List<int>();
                var symbolColumns = groupedSymbols[c];
                var topSymbolY = topSymbolYs[c];
                for (var r = 0; r < symbolColumns.Count; r++)
                {
                    var index = c + r * groupedSymbols.Count;
                    logger.PLAYER_DEBUG(GameLogCategory.UI, "Index " + index+"linkedPrize.values "+linkedPrize.values.Length);
                    logger.PLAYER_DEBUG(GameLogCategory.UI, "Data Symbol Len "+data.symbols);
                    logger.PLAYER_DEBUG(GameLogCategory.UI, "col "+ c + " row "+r+"linkedPrize.values "+linkedPrize.values[0].Length);
                    var amount = linkedPrize.values[c][r];
                    logger.PLAYER_DEBUG(GameLogCategory.UI, "Index "+index);
                    var symbolType = data.symbols[index];
                    logger.PLAYER_DEBUG(GameLogCategory.UI, "StartReveal_Routine 1");
                    var symbol = symbolColumns[r];
                    
                    #region Added Multiplier Logic

                    // A gold cell flagged in the linked prize becomes a multiplier: its value
                    // comes from symbolValues at row * 5 + col, and its label reads as a count
                    // followed by X.
                    if (bonusController.HasMultiplier && symbolType == SymbolType.GOLD 
                                                      && linkedPrize.symbols[c][r] && !zapMap.ContainsKey(symbol))
                    {
                        symbol.SetSymbolData(symbolType, bonusController.symbolValues[GetMultiplierIndex(r,c)], 
                            CurrentPlayIndex == 0, bonusController.HasMultiplier);
                        mulitply = true;
                        multipliedSymbols = new List<WFD_QuickCashSymbol>();
                        // Its zap targets are every flagged cell that is not gold in this play.
                        for (int col = 0; col <  groupedSymbols.Count; col++)
                        {
                            for (int row = 0; row <  groupedSymbols[col].Count; row++)
                            {
                                int symbolIndex = col + row * groupedSymbols.Count;
                                var speAmount = linkedPrize.values[col][row];
                                var symType = data.symbols[symbolIndex];
                                var coinSymbol = groupedSymbols[col][row];
                                if (linkedPrize.symbols[col][row] && symType != SymbolType.GOLD)
                                {
                                    multipliedSymbols.Add(coinSymbol);
                                }
                            }
                        }
                        zapMap.Add(symbol, multipliedSymbols);
                        
                    }
                    #endregion
                    
                    else if(!valuedSymbols.Contains(symbol) && !zapMap.ContainsKey(symbol))
                        symbol.SetSymbolData(symbolType, amount, CurrentPlayIndex == 0);


                    // Hidden symbols are shown and tweened onto their row's target y.
                    if (symbol.IsHidden)
                    {
                        symbol.gameObject.SetActive(true);
                        spinTweeners.Add(symbol.transform.DOMoveY
                            (TARGETS_Ys[r], moveDuration)
                        );

                        symbol.SetHiddenStatus(false);
                    }
                    // A positive prize marks the symbol for payout; the Contains check stops
                    // duplicates across linked prizes.
                    if (amount > 0)
                    {
                        if (!valuedSymbols.Contains(symbol)) valuedSymbols.Add(symbol);
                        hiddenRowsPerColumn[c].Add(r);
                    }
                   
                }
            }
        else
        {
            logger.PLAYER_DEBUG(GameLogCategory.UI, "StartReveal_Routine 2");
            for (var c = 0; c < groupedSymbols.Count; c++)
            {
                hiddenRowsPerColumn[c] = new List<int>();
                var symbolColumns = groupedSymbols[c];
                var topSymbolY = topSymbolYs[c];
                for (var r = 0; r < symbolColumns.Count; r++)
                {
                    var index = c + r * groupedSymbols.Count;
                    var symbolType = data.symbols[index];
                    var symbol = symbolColumns[r];
                    if(!valuedSymbols.Contains(symbol)&& !zapMap.ContainsKey(symbol))
                        symbol.SetSymbolData(symbolType,0,CurrentPlayIndex == 0);

                    if (symbol.IsHidden)
                    {
                        symbol.gameObject.SetActive(true);
                        spinTweeners.Add(symbol.transform.DOMoveY
                            (TARGETS_Ys[r], moveDuration)
                        );

                        symbol.SetHiddenStatus(false);
                    }
                }
            }
        }

        if (spinTweeners != null)
        {
            // Waiting on each tween in turn ends once the longest one has finished.
            foreach (var tweener in spinTweeners)
                yield return tweener.WaitForCompletion();
        
            spinTweeners?.Clear();
        }

        // With no valued symbols, the zap and payout steps are skipped and the routine goes
        // straight to completion.
        if (valuedSymbols.Count > 0)
        {
            // Each column is restacked with hidden symbols first and visible ones after, keeping
            // their relative order, and labels that hold text are turned on.
            for (var c = 0; c < groupedSymbols.Count; c++)
            {
                var symbolColumns = groupedSymbols[c];
                var repositionedSymbolColumns = new List<WFD_QuickCashSymbol>();
                var symbolsToMove = new List<WFD_QuickCashSymbol>();
                var remainingSymbols = new List<WFD_QuickCashSymbol>();
                var topSymbolY = topSymbolYs[c];
                for (var r = 0; r < symbolColumns.Count; r++)
                {
                    var symbol = symbolColumns[r];
                    if (symbol.IsHidden)
                    {
                        symbolsToMove.Add(symbol);
                        continue;
                    }

                    remainingSymbols.Add(symbol);
                }

                repositionedSymbolColumns.AddRange(symbolsToMove);
                repositionedSymbolColumns.AddRange(remainingSymbols);
                for (var r = repositionedSymbolColumns.Count - 1; r >= 0; r--)
                {
                    var symbol = repositionedSymbolColumns[r];
                    if (symbol.symbolText.text != "") symbol.symbolText.gameObject.SetActive(true);
                }

                groupedSymbols[c] = repositionedSymbolColumns;
            }
            #region multiply logic

            if (mulitply)
            {
                multiplierZap.Play();
                yield return new WaitForSeconds(1);
                // Each multiplier symbol fires one zap per target, using zaps[i] for the i-th
                // target, so zaps needs as many entries as the longest target list. Multipliers
                // are staggered 0.5 s apart.
                foreach (var zapList in zapMap)
                {
                    for (int i = 0; i < zapList.Value.Count; i++)
                    {
                        zaps[i].transform.position = zapList.Value[i].transform.position;
                        StartCoroutine(AnimateZapToCoin(
                            zaps[i],
                            zapList.Key,
                            zapList.Value[i],
                            0.5f));
                    }
                    yield return new WaitForSeconds(0.5f);
                }
            }
            
            #endregion
            
            
            yield return new WaitForSeconds(1f);
            
            var canContinue = false;
            // The routine pauses until the controller calls back, however long its win
            // presentation takes.
            bonusController.SetWinningAmount(valuedSymbols, () => { canContinue = true; });
            yield return new WaitUntil(() => canContinue);
            for (var c = 0; c < groupedSymbols.Count; c++)
            {
                var symbolColumns = groupedSymbols[c];
                var repositionedSymbolColumns = new List<WFD_QuickCashSymbol>();
                var symbolsToMove = new List<WFD_QuickCashSymbol>();
                var remainingSymbols = new List<WFD_QuickCashSymbol>();
                var topSymbolY = topSymbolYs[c];
                for (var r = 0; r < symbolColumns.Count; r++)
                {
                    var symbol = symbolColumns[r];
                    if (symbol.IsHidden)
                    {
                        symbolsToMove.Add(symbol);
                        continue;
                    }

                    remainingSymbols.Add(symbol);
                }

                repositionedSymbolColumns.AddRange(symbolsToMove);
                repositionedSymbolColumns.AddRange(remainingSymbols);
                for (var r = repositionedSymbolColumns.Count - 1; r >= 0; r--)
                {
                    
                    var symbol = repositionedSymbolColumns[r];
                    // Restacked symbols slide to evenly spaced rows below the column top: a top of
                    // 220 and spacing of 220 put row 2 at -220. These tweens are not awaited.
                    spinTweeners.Add(symbol.transform.DOMoveY
                        (topSymbolY - MOVE_DISTANCE * r, moveDuration)
                    );
                    if (symbol.symbolText.text != "") symbol.symbolText.gameObject.SetActive(true);
                }

                groupedSymbols[c] = repositionedSymbolColumns;
            }
        }

        // The completion callback runs before labels are cleared, so IsSpinning is already false
        // when the final loop resets the text.
        onComplete?.Invoke();

        for (var c = 0; c < groupedSymbols.Count; c++)
        {
            hiddenRowsPerColumn[c] = new List<int>();
            var symbolColumns = groupedSymbols[c];
            var topSymbolY = topSymbolYs[c];
            for (var r = 0; r < symbolColumns.Count; r++) symbolColumns[r].symbolText.text = "";
        }
    }

    /// <summary>
    /// Moves the zap from the multiplier to the coin, hides it, and then multiplies the coin's
    /// amount by the multiplier's amount: 3 on a coin of 50 shows 150.
    /// </summary>
    private IEnumerator AnimateZapToCoin(GameObject zap, WFD_QuickCashSymbol from, WFD_QuickCashSymbol to, float duration)
    {
        zap.transform.position = from.transform.position;
        zap.SetActive(true);
        yield return zap.transform.DOMove(to.transform.position, duration)
            .SetEase(Ease.OutQuad)
            .WaitForCompletion();
        zap.SetActive(false);
        to.SetMultipliedValue(from.SymbolAmount);
    }

    /// <summary>
    /// Matches the grid's row-major indexing for five columns: row 1, column 2 gives 7.
    /// </summary>
    private int GetMultiplierIndex(int row, int col)
    {
        return (row) * 5 + col;
    }
}
