/*
 * Picks a rising sound clip as bonus symbols are revealed column by column. Execute is called once
 * per revealed slot. The first column registers each bonus symbol it shows. Each later column
 * plays the next clip only when a registered symbol has appeared in every column so far. After
 * TOTAL_SYMBOLS_COUNT reveals, or on ForceReset, all counters and the symbol map start over.
 * Example with 3 per column: symbol A in column 0 plays clip 0; A again in column 1 plays clip 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonusSymbolSoundEffectHandler : MonoBehaviour
{
    protected int symbolRevealCount = 0;
    protected int symbolRevealColumnCount = 0;
    protected int symbolRevealTriggerCount = 0;
    protected int currentColumn = 0;
    protected bool triggeredRevealSound = false;
    /// <summary>
    /// Maps each bonus symbol to the number of consecutive columns, counted from column 0, in which
    /// it has appeared.
    /// </summary>
    protected Dictionary<SymbolType, int> lastSymbols = new Dictionary<SymbolType, int>();
    [SerializeField] protected int TOTAL_SYMBOLS_PER_COLUMN = 3;
    [SerializeField] protected int TOTAL_SYMBOLS_COUNT = 9;
    [SerializeField] protected AudioClipCollection bonusLands_sfx;

    public virtual void Execute(GridSlot slot)
    {
        symbolRevealCount++;
        symbolRevealColumnCount++;

        if (PulltabsUtility.IsBonusSymbol(slot.Symbol))
        {
            if (lastSymbols.ContainsKey(slot.Symbol))
            {
                // Fires only for a symbol whose streak equals the number of clips already played,
                // and only when that number equals the current column. At most one clip plays per
                // column, because triggeredRevealSound blocks the rest.
                if (!triggeredRevealSound && lastSymbols[slot.Symbol] == symbolRevealTriggerCount && symbolRevealTriggerCount == currentColumn)
                {
                    // It's time to "trigger" the next sound!
                    bonusLands_sfx.GetClip(symbolRevealTriggerCount)?.Play();
                    triggeredRevealSound = true;
                    symbolRevealTriggerCount++;
                }

                // Extends the streak only on the symbol's first appearance in the current column.
                // A gap column leaves the count behind currentColumn, so the symbol can no longer
                // trigger.
                if (lastSymbols[slot.Symbol] == currentColumn)
                {
                    lastSymbols[slot.Symbol]++;
                }
            }
            else if (symbolRevealCount <= TOTAL_SYMBOLS_PER_COLUMN)
            {
                // New bonus symbols are registered only among the first column's reveals, because
                // symbolRevealCount is still at most TOTAL_SYMBOLS_PER_COLUMN. Later newcomers are
                // ignored.
                lastSymbols.Add(slot.Symbol, 1);

                if (!triggeredRevealSound)
                {
                    // It's time to "trigger" the next sound!
                    bonusLands_sfx.GetClip(symbolRevealTriggerCount)?.Play();
                    triggeredRevealSound = true;
                    symbolRevealTriggerCount++;
                }
            }
        }

        // Every TOTAL_SYMBOLS_PER_COLUMN reveals close a column and allow one trigger in the next
        // column.
        if (symbolRevealColumnCount >= TOTAL_SYMBOLS_PER_COLUMN)
        {
            symbolRevealColumnCount = 0;
            currentColumn++;
            triggeredRevealSound = false;
        }

        // Reset if we reach the max symbol per scratch
        if (symbolRevealCount >= TOTAL_SYMBOLS_COUNT)
        {
            symbolRevealCount = 0;
            symbolRevealColumnCount = 0;
            symbolRevealTriggerCount = 0;
            triggeredRevealSound = false;
            currentColumn = 0;
            lastSymbols = new Dictionary<SymbolType, int>();
        }
    }

    public virtual void ForceReset()
    {
        symbolRevealCount = 0;
        symbolRevealColumnCount = 0;
        symbolRevealTriggerCount = 0;
        triggeredRevealSound = false;
        currentColumn = 0;
        lastSymbols = new Dictionary<SymbolType, int>();
    }
}
