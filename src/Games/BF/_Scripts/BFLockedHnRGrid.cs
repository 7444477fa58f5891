/*
 * Drives the grid for the locked-row hold-and-spin bonus, where slots in the controller's
 * StickiedSymbols keep their symbol across spins and columns given to SetUnlockedRows can take new
 * symbols in their locked slots. Reveals run column by column from defaultRevealSlotSteps:
 * RevealOut_Routine hides non-stickied slots and recounts visible locked coins per column, then
 * RevealIn_Routine sets prize values and makes non-stickied slots appear. SetUnlockedRows must be
 * called before SetSymbols, which reads its list, and SetRevealToEndState skips the animations and
 * jumps to the final symbols.
 */
using _Core._Scripts.Utility;
using ScriptsSharedByGames.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFLockedHnRGrid : BFGrid
    {
        /// <summary>
        /// Dictionary mapping the Locked symbol, to its equivalent unlocked counterpart
        /// Key: Locked symbol (should only be one of the range 14-18)
        /// Value: Unlocked symbol (should only be one of the range 20-24)
        /// </summary>
        public readonly Dictionary<SymbolType, SymbolType> SymbolUnlockMapping = new Dictionary<SymbolType, SymbolType>
        {
            { (SymbolType)14, (SymbolType)20 },
            { (SymbolType)15, (SymbolType)21 },
            { (SymbolType)16, (SymbolType)22 },
            { (SymbolType)17, (SymbolType)23 },
            { (SymbolType)18, (SymbolType)24 },
        };

        [SerializeField] private BFLockedRowHnRBonus m_Controller;
        
        /// <summary>
        /// Column indexes copied in SetUnlockedRows; null until that call.
        /// </summary>
        private List<int> m_UnlockedIndexes;
        
        /// <summary>
        /// Each inner array is one reveal step holding one column's slot indices in row order, for
        /// a row width of 5.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps { get; } =
        {
            new [] { 0, 5, 10 },
            new [] { 1, 6, 11 },
            new [] { 2, 7, 12 },
            new [] { 3, 8, 13 },
            new [] { 4, 9, 14 }
        };

        /// <summary>
        /// Sorting order given to stickied slots during reveal-out so they draw in front of the
        /// slots being hidden.
        /// </summary>
        private const int SLOT_FRONT_LAYER = 9;

        private static BFGameController GameController => Singleton<AbstractGameController>.Instance as BFGameController;

        private readonly WaitForSeconds m_WaitFor2Secs = new WaitForSeconds(2f);

        /// <summary>
        /// Hooks the reveal-out sound, clears the symbols, and copies the reveal animation timing
        /// into the base-game fields.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            OnRevealSymbolsOutStartedEvent += PlayRevealOutSfx;
            
            ResetGridSymbols();
            
            baseGameRevealInAnimationBounceTime = revealInAnimationBehaviour.OverShootDuration;
            baseGameRevealOutAnimationCurve = revealOutAnimationBehaviour.Curve;
        }

        /// <summary>
        /// Assigns symbols in slot order, all darkened; types must not hold more entries than
        /// slotsList.
        /// </summary>
        public void Setup(List<SymbolType> types)
        {
            ResetSortingOrder();
            for (var i = 0; i < types.Count; i++)
            {
                slotsList[i].SetColor(GameController.DarkColour);
                slotsList[i].SetSymbol(types[i]);
            }
        }
        
        /// <summary>
        /// Walks slots and currentData.symbolValues in parallel by index. Jackpot symbols are left
        /// alone; a locked coin not yet stickied is highlighted with its value, a stickied one only
        /// has its prize set, and any other symbol gets nothing.
        /// </summary>
        protected override void SetSymbolValues()
        {
            if (currentData.hasSymbolValues)
            {
                for (int i = 0; i < slotsList.Count; i++)
                {
                    BFGridSlot s = slotsList[i] as BFGridSlot;
                    if (s.Symbol.In(GameController.JackpotSymbols))
                        continue;

                    if(s.Symbol.In(GameController.LockedCoinSymbols))
                    {
                        if (!s.In(m_Controller.StickiedSymbols))
                        {
                            s.HighlightSlot(currentData.symbolValues[i]);
                        }
                        else
                        {
                            s.SetPrize(currentData.symbolValues[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides non-stickied slots one column step at a time with no wait between steps, and lifts
        /// stickied slots to SLOT_FRONT_LAYER so they stay in front; each slot's reveal-out
        /// behaviour is assigned before Hide so the hide uses it. After the hides finish and the
        /// configured RevealOutEndDelay passes, the ended event fires and the per-column coin
        /// counts are rebuilt.
        /// </summary>
        protected override IEnumerator RevealOut_Routine()
        {
            InvokeRevealSymbolsOutStartedEvent();

            int stepsCount = defaultRevealSlotSteps.Length;
            for (int stepIndex = 0; stepIndex < stepsCount; stepIndex++)
            {
                int[] steps = defaultRevealSlotSteps[stepIndex];
                for (int i = 0; i < steps.Length; i++)
                {
                    int index = steps[i];
                    slots[index].GetSlotSymbol<BFGridSlotSymbol>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;

                    if(!m_Controller.StickiedSymbols.Contains(slots[index] as BFGridSlot))
                    {
                        slots[index].SetCoords(slots[index].GetCoords());
                        slots[index].Hide();
                    }
                    else
                    {
                        slots[index].SetSortingOrder(SLOT_FRONT_LAYER);
                    }
                }

                OnRevealOutStep(stepIndex, steps);
            }

            yield return waitSymbolsHiding;

            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay"), true);
            InvokeRevealSymbolsOutEndedEvent();
            
            OnRevealInStartedStep();
        }

        /// <summary>
        /// Counts, per column, the visible locked coins in every row but the last and stores the
        /// count in collected. Example with a row width of 5 and three rows: column 2 checks slots
        /// 2 and 7.
        /// </summary>
        protected override void OnRevealInStartedStep()
        {
            var gameController = Singleton<AbstractGameController>.InstanceAs<BFGameController>();
            for (int i = 0; i < bounds.x; i++)
            {
                collected[i] = 0;
                for (int j = 0; j < bounds.y - 1; j++)
                {
                    var slot = slots[i + j * bounds.x] as BFGridSlot;
                    if (slot.SpriteRenderer.enabled && slot.Symbol.In(gameController.LockedCoinSymbols))
                    {
                        collected[i]++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies the list, so later changes to the caller's list do not affect this grid;
        /// SetSymbols uses the values as column indexes.
        /// </summary>
        public void SetUnlockedRows(List<int> unlockedIndexes)
        {
            m_UnlockedIndexes = unlockedIndexes.ToList();
        }

        /// <summary>
        /// First expands each unlocked column into its slot indices for every row but the last:
        /// with a row width of 5 and three rows, column 3 gives slots 3 and 8. A slot keeps its
        /// locked coin unless its index is in that set, and stickied slots keep their symbol either
        /// way. Buffalo symbols are drawn white and the rest dark, and a buffalo landing in an
        /// unlocked slot has its chain set straight to the unlocked state.
        /// </summary>
        public override void SetSymbols(SymbolType[] symbols)
        {
            int columnUnlockRows = bounds.y - 1;
            
            List<int> unlockedList = new List<int>(bounds.x * columnUnlockRows);
            m_UnlockedIndexes.ForEach((col) =>
            {
                for (int i = 0; i < columnUnlockRows; i++)
                {
                    unlockedList.Add(col + (i * bounds.x));
                }
            });
            
            var unlockedIndices = unlockedList.ToArray();
            
            for (int i = 0; i < Slots.Count; i++)
            {
                // Slots beyond the given symbols keep what they already show.
                if (i > symbols.Length - 1)
                    break;
                
                var isIndexUnlocked = i.In(unlockedIndices);
                
                var gridSlot = Slots[i] as BFGridSlotBase;
                
                if (!isIndexUnlocked && Slots[i].Symbol.In(GameController.LockedCoinSymbols))
                    continue;
                
                bool isBuffalo = symbols[i].In(GameController.BuffaloSymbols);

                if (!m_Controller.StickiedSymbols.Contains(gridSlot as BFGridSlot))
                {
                    gridSlot.SetColor(isBuffalo ? Color.white : GameController.DarkColour);
                    gridSlot.SetSymbol(symbols[i]);
                }
                    
                if (isIndexUnlocked && isBuffalo)
                {
                    gridSlot.GetSlotSymbol<BFLockedHnRGridSlotSymbol>().SetUnlocked();
                }
            }
        }
        
        /// <summary>
        /// Hands the grid's expectation and reveal animation settings to every slot symbol first,
        /// then runs the coin reveal and holds two more seconds before returning.
        /// </summary>
        protected override IEnumerator RevealIn_Routine()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                BFGridSlotSymbol slotSymbol = slots[i].GetSlotSymbol<BFGridSlotSymbol>();

                slotSymbol.expectationAnimationBehaviour = expectationAnimationBehaviour;
                slotSymbol.revealInAnimationBehaviour = revealInAnimationBehaviour;
                slotSymbol.revealOutAnimationBehaviour = revealOutAnimationBehaviour;
            }

            yield return SetCoinsRoutine();

            yield return m_WaitFor2Secs;
        }

        private IEnumerator SetCoinsRoutine()
        {
            InvokeRevealSymbolsInStartedEvent();

            SetSymbolValues();

            int revealSteps = defaultRevealSlotSteps.Length;
            
            for (int stepIndex = 0; stepIndex < revealSteps; stepIndex++)
            {
                int[] steps = defaultRevealSlotSteps[stepIndex];
                for (int i = 0; i < steps.Length; i++)
                {
                    int index = steps[i];
                    // Each slot gets its reveal-in behaviour fresh from
                    // GetSlotAnimationInBehaviour, then only non-stickied slots appear; stickied
                    // slots stay as they are.
                    slots[index].GetSlotSymbol<BFGridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();

                    if(!m_Controller.StickiedSymbols.Contains(slots[index] as BFGridSlot))
                    {
                        slots[index].Appear(false);
                    }
                }

                OnRevealInStep(stepIndex, steps);

                // Whether to pause after this column, and for how long, comes from the base class.
                if (WaitForRevealStep(stepIndex, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval(), true);
                }
            }

            yield return waitSymbolsAppearing;
            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Adds a reveal sound on every column step on top of the base step handling.
        /// </summary>
        protected override void OnRevealInStep(int stepsIndex, int[] steps)
        {
            base.OnRevealInStep(stepsIndex, steps);
            Singleton<SoundManager>.Instance.PlaySingle("SFX_DE_reveal_in");
        }

        /// <summary>
        /// Stops and ends any running reveal before overwriting, so that coroutine cannot change
        /// slots afterwards. Every slot up to symbols.Length is set, shown without animation and
        /// darkened unless it holds a buffalo; unlike SetSymbols, stickied slots are overwritten
        /// too. The callback runs last.
        /// </summary>
        public override void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
        {
            if (revealRoutine != null)
            {
                StopCoroutine(revealRoutine);
                EndReveal();
            }

            for (int i = 0; i < symbols.Length; i++)
            {
                SymbolType symbol = symbols[i];
                var slot = slotsList[i] as BFGridSlot;
                
                slot.SetSymbol(symbol);
                slot.AppearRaw();
                slot.Darken(!symbol.In(GameController.BuffaloSymbols));
            }

            onEndReveal?.Invoke();
        }
    }
}
