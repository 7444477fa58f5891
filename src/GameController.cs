/*
 * Drives a slot round from a ticket string to a configured grid, and into and out of the bonus
 * scene. A ticket comes either from the server through OnServerTicketArrival, or from local
 * samples or a dummy asset in BuildGridData; both paths parse it through CreateGridData. The
 * server path then passes it to ConfigGridData to refine it, play it and assign prizes.
 * RemoveSymbols and RemoveWildSymbols rewrite an already parsed GridData in place. Bonus entry
 * runs StartBonus and then StartBonusScene.
 */
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Slot;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using UnityEngine;
using SlotsGame.SharedResources;

//Base class to control Slot loops and events.
public class GameController : AbstractGameController
{
    [SerializeField] protected GameCameraBase gameCamera;

    public GameCameraBase GameCamera => gameCamera;

    [SerializeField] private float stopBtnDelay = 0.5f;

    protected virtual bool IncludeBonusSymbols => true;

    /// <summary>
    /// Logs an error and returns null for every index, so StartBonusScene stops at its null check
    /// unless this is overridden.
    /// </summary>
    protected override BonusBase GetBonus(int index)
    {
        Debug.LogError($"Null bonus index ({index}) input!");
        return null;
    }

    /// <summary>
    /// Ticket sources fall back in order: the local ticket controller in LocalSamples mode, then a
    /// random sample asset in that mode, otherwise the dummy asset. The cast with as yields null if
    /// CreateGridData returns a type other than GRIDDATA.
    /// </summary>
    protected override GRIDDATA BuildGridData<GRIDDATA>()
    {
        AbstractGrid grid = GetGrid<AbstractGrid>();

        string ticket = null;

        if (inputMode == InputMode.LocalSamples && LocalTicketController != null)
        {
            ticket = LocalTicketController.GetNextTicket();
            gameTerminal.currentTicket = ticket;
            Cabinet.model.currentPlay.ticketId = LocalTicketController.LastTicketId;
        }

        if (ticket == null)
        {
            TextAsset assetToUse;

            if (inputMode == InputMode.LocalSamples)
            {
                Debug.Log("Returned no ticket string, using fallback: [Random Ticket]");
                assetToUse = ticketSamples[Random.Range(0, ticketSamples.Length)];
            }
            else
            {
                assetToUse = ticketDummy;
            }

            ticket = assetToUse.text;
        }

        return CreateGridData(ticket, grid) as GRIDDATA;
    }

    /// <summary>
    /// Swaps every excluded symbol for a non-awarding one and drops winlines of excluded symbols.
    /// data.symbols is changed in place, because currentGridSymbols is the same array.
    /// </summary>
    protected GridData RemoveSymbols(GridData data, SymbolType[] excludedSymbols)
    {
        SymbolType[] currentGridSymbols = data.symbols;
        GridData.SymbolDataBlock[] availableReplacements = data.GetNonAwardingSymbols(excludedSymbols);

        for (int i = 0; i < currentGridSymbols.Length; i++)
        {
            if (excludedSymbols.Contains(currentGridSymbols[i]))
            {
                // Random ordering picks a block of a different type whose count is below 2, and
                // raising count after each use caps how often one block is chosen. When no block
                // qualifies, the loop stops and any later excluded symbols stay.
                var replacementBlock = availableReplacements.OrderBy(r => Random.Range(0f, 1f))
                    .FirstOrDefault(r => r.type != currentGridSymbols[i] && r.count < 2);

                if (replacementBlock == null)
                {
                    Debug.LogError("Ran out of replacements!");
                    break;
                }

                currentGridSymbols[i] = replacementBlock.type;
                replacementBlock.count++;
            }
        }

        List<WinlineData> winlinesData = new List<WinlineData>();

        if (data.winlinesData != null)
        {
            winlinesData = new List<WinlineData>(data.winlinesData);

            for (int i = 0; i < winlinesData.Count; i++)
            {
                if (excludedSymbols.Contains(winlinesData[i].symbol))
                {
                    winlinesData.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the next item from being skipped:
                    // removing index 1 of [A, X, B] moves B to 1, and i returns to 0 so the next
                    // pass reads B.
                    i--;
                }
            }
        }

        data.symbols = currentGridSymbols;
        data.winlinesData = winlinesData.ToArray();

        return data;
    }

    /// <summary>
    /// Replaces each wild with a plain symbol while keeping winlines intact; wilds join the
    /// exclusions, so a replacement is never itself wild.
    /// </summary>
    protected GridData RemoveWildSymbols(GridData data, SymbolType[] excludedSymbols)
    {
        SymbolType[] currentGridSymbols = data.symbols;
        WinlineData[] winlinesData = data.winlinesData;

        var excludedWithWilds = new List<SymbolType>(excludedSymbols);
        excludedWithWilds.Add(SymbolType.wild);

        GridData.SymbolDataBlock[] availableReplacements = data.GetNonAwardingSymbols(excludedWithWilds.ToArray());

        List<WinlineData> winlinesThroughSlot = new List<WinlineData>();

        for (int i = 0; i < currentGridSymbols.Length; i++)
        {
            if (currentGridSymbols[i] == SymbolType.wild)
            {
                winlinesThroughSlot.Clear();

                for (int j = 0; j < winlinesData.Length; j++)
                {
                    if (winlinesData[j].slotIndexes.Contains(i))
                    {
                        winlinesThroughSlot.Add(winlinesData[j]);
                    }
                }

                if (winlinesThroughSlot.Count > 0)
                {
                    if (winlinesThroughSlot.Count > 1)
                    {
                        Debug.LogError($"Attempting to remove wild symbol necessary for {winlinesThroughSlot.Count} winlines!");
                    }

                    // A wild on a winline takes that winline's symbol; with several winlines, only
                    // the first is honoured after the error is logged.
                    currentGridSymbols[i] = winlinesThroughSlot[0].symbol;
                }
                else if (availableReplacements.Length > 0)
                {
                    currentGridSymbols[i] = availableReplacements[0].type;
                    availableReplacements[0].count++;

                    // Blocks reaching 3 uses are dropped, and the first remaining block is always
                    // used next.
                    availableReplacements = availableReplacements.Where(r => r.count < 3).ToArray();
                }
                else
                {
                    Debug.LogError("No replacements available for wild replacement!");
                }
            }
        }

        data.winlinesData = winlinesData;
        data.symbols = currentGridSymbols;

        return data;
    }

    #region Server Methods

    public override void OnServerTicketArrival(string rawTicket, int[] balances)
    {
        // The cash event fires with the balance held before this ticket, and the credit balance is
        // only written after the grid is built.
        InvokeOnCashChangeEvent(CashAmount);
        gameTerminal.currentTicket = rawTicket;
        GenerateGridData(rawTicket);
        CashAmount = balances[(int)EWalletType.Credit];
        layout.UpdateWinOutput(0, false);
        InvokeOnPlayStartEvent();
    }

    public override void OnServerTicketFailed()
    {
        
    }

    #endregion

    protected override void GenerateGridData(string ticket)
    {
        ConfigGridData(CreateGridData(ticket, grid), grid);
    }

    protected virtual AbstractGridData CreateGridData(string ticket, AbstractGrid gridParam)
    {
        GridData gridDataParseData = new GridData(ticket, gridParam.RevealDirection, TopSymbolsExpectation,
            UseScatterExpectation, gridParam.RevealPerColumn, gridParam.ExpectationSymbols, gridParam.RemovedSymbolsForScatterExpectations);

        // Clamps to 0..BonusCount inclusive, e.g. 5 with BonusCount 3 becomes 3, and -1 becomes 0.
        gridDataParseData.bonusIndex = Mathf.Clamp(gridDataParseData.bonusIndex, 0, BonusCount);

        return gridDataParseData;
    }

    protected virtual void ConfigGridData(AbstractGridData gridData, AbstractGrid grid)
    {
        // Refinement runs before the grid plays the data, and the prize index is assigned only
        // after that.
        RefineGridData(gridData);
        grid.PlayWithData(gridData);
        AssignPrizeIndex(gridData);
    }
    
    public override void StartBonus()
    {
        Cabinet.gameFSM.DispatchEventInStates(GameEventType.EnterBonusScene);

        InBonus = true;
        InvokeOnBonusStartEvent();

        gameState = GameState.BONUS_PLAYING;
    }

    public override void StartBonusScene()
    {
        var bonus = GetBonus(BonusIndex);

        if (bonus == null)
        {
            Debug.LogError($"Got null value for Bonus {BonusIndex}");
            return;
        }

        // Reached only with a non-null bonus, so a failed lookup leaves InBonusScene unchanged.
        InBonusScene = true;

        gameCamera.EnterBonus(BonusIndex, bonus, BonusPrize);
    }

    public override void StartBonusReturn()
    {
        // The camera moves back before the base return logic runs.
        gameCamera.MoveToMain();
        base.StartBonusReturn();
    }

    public void AdjustTotalWin(int value)
    {
        currentData.totalPrize = value;
    }
}
