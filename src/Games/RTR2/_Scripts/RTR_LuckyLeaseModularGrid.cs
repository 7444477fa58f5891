/*
 * Grid for the Lucky Lease bonus that, before handing new data to the base grid, records which
 * slots newly hold a Firelink symbol, whether one of those is a BARREL, and whether every slot now
 * holds a Firelink symbol. ResetedPlays is true whenever at least one new Firelink symbol appeared
 * in the last update.
 */
using System.Collections.Generic;
using Grid.OldModularGrid;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseModularGrid : ModularGrid
    {
        public bool ResetedPlays => firelinkSymbolsToReveal.Count > 0;
        [HideInInspector]
        public bool SlotsFullWithFirelinkSymbol = false;
        // tracks the redbarrel posibility visually
        public bool revealedBarrelInCurrentPlay = false;

        private List<int> firelinkSymbolsToReveal = new List<int>();

        private readonly List<int> gridSymbolOrder = new List<int> {
                0, 5, 10, 15,
                1, 6, 11, 16,
                2, 7, 12, 17,
                3, 8, 13, 18,
                4, 9, 14, 19
        };

        public override void SetCurrentData<TGridData>(TGridData data)
        {
            SlotsFullWithFirelinkSymbol = true;
            revealedBarrelInCurrentPlay = false;

            firelinkSymbolsToReveal.Clear();

            // A slot counts as new when its symbol differs from the previous data, or, before any
            // data exists, from the symbol the slot shows; this must run before
            // base.SetCurrentData replaces currentData. data.symbols needs at least one entry per
            // slot.
            for (int i = 0; i < this.Slots.Count; i++)
            {
                if(RTR_Utils.IsFirelinkSymbol(data.symbols[i]))
                {
                    if ((currentData != null && currentData.symbols[i] != data.symbols[i]) || 
                        (currentData == null && Slots[i].Symbol != data.symbols[i]))
                    {
                        firelinkSymbolsToReveal.Add(i);
                        if(data.symbols[i] == SymbolType.BARREL)
                            revealedBarrelInCurrentPlay = true;
                    }
                }
                else
                {
                    SlotsFullWithFirelinkSymbol = false;
                }
            }

            base.SetCurrentData(data);
        }

        public override void SetRevealToEndState(SymbolType[] symbols, System.Action onEndReveal)
        {
            // After the base call the symbols are set directly and the callback runs
            // synchronously.
            base.SetRevealToEndState(symbols, onEndReveal);

            SetSymbols(symbols);
            onEndReveal?.Invoke();
        }

        public  void SetInitialSymbols() {
            SetSymbols(startingSymbols.ToArray());
        }
    }
}
