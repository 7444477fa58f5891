/*
 * Hold-and-respin grid that reveals and hides slots in five steps and leaves every slot registered
 * in HnRController.StickyCoin untouched. SetGridEqualToFirstSpin places the first play's symbols
 * and registers slots with stick symbols as sticky, which the reveal routines then skip.
 * SetHnRToLastPlay writes a given set of symbols and values directly. Jackpot symbols never show a
 * numeric value.
 */
using _Core._Scripts.Utility;
using System.Collections; 
using System.Linq;
using UnityEngine;

namespace ELNEVIA 
{
    public class ELNEVIA_HnRGrid : ELNEVIA_Grid
    {
        [SerializeField] protected ELNEVIA_HnRBonus HnRController;
        /// <summary>
        /// Step k lists slots k, k+5, k+10, k+15 and k+20, so the five steps cover slots 0 to 24,
        /// each exactly once.
        /// </summary>
        protected override int[][] defaultRevealSlotSteps { get; } =
        {
                new[] {0, 5, 10, 15, 20},
                new[] {1, 6, 11, 16, 21},
                new[] {2, 7, 12, 17, 22},
                new[] {3, 8, 13, 18, 23},
                new[] {4, 9, 14, 19, 24}
        };

        /// <summary>
        /// Valued sticky coins are raised to 50 so they draw above ordinary slots at 5.
        /// </summary>
        const int FRONT_LAYER_ORDER = 50;
        const int DEAFULT_LAYER_ORDER = 5;

        /// <summary>
        /// Each step sets the reveal behaviour on all its slots but only makes non-sticky slots
        /// appear; the appear argument is false when the symbol is one that sticks. The step's
        /// reel-stop sound is indexed by step, so m_reelStopCustomAudioClipSFX needs five entries.
        /// </summary>
        protected override IEnumerator RevealIn_Routine()
        {
            InvokeRevealSymbolsInStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                var columnIndexes = defaultRevealSlotSteps[revealStep];
                for (int i = 0; i < columnIndexes.Length; i++)
                {
                    int slotIndex = columnIndexes[i];

                    var slot = (ELNEVIA_GridSlot)slots[slotIndex];
                    slot.GetSlotSymbol<ELNEVIA_GridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
                    if (!HnRController.StickyCoin.Contains(slot))
                    {
                        slot.AppearForHnR(!HnRController.SymbolsToStick.Contains(slot.Symbol));
                        slot.SetSortingOrder(DEAFULT_LAYER_ORDER);

                    }
                }

                m_reelStopCustomAudioClipSFX[revealStep].Play();
                OnRevealInStep(revealStep, columnIndexes);

                // The column interval is waited on only when WaitForRevealStep allows it for this
                // step.
                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval());
                }
            }

            yield return waitSymbolsAppearing;

            InvokeRevealSymbolsInEndedEvent();
        }

        /// <summary>
        /// Mirrors the reveal-in without per-step pauses: sticky slots stay visible, then the
        /// routine waits for hiding to finish plus the configured RevealOutEndDelay.
        /// </summary>
        protected override IEnumerator RevealOut_Routine()
        {
            InvokeRevealSymbolsOutStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                var columnIndexes = defaultRevealSlotSteps[revealStep];
                for (int i = 0; i < columnIndexes.Length; i++)
                {
                    int slotIndex = columnIndexes[i];

                    var slot = (ELNEVIA_GridSlot)slots[slotIndex];

                    slot.GetSlotSymbol<ELNEVIA_GridSlotSymbolBase>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
                    if (!HnRController.StickyCoin.Contains(slot))
                    {
                        slot.HideForHnR();
                        slot.SetSortingOrder(DEAFULT_LAYER_ORDER);
                    }

                }

                OnRevealOutStep(revealStep, columnIndexes);
            }

            yield return waitSymbolsHiding;
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay"));

            InvokeRevealSymbolsOutEndedEvent();
        }

        /// <summary>
        /// symbolValues is indexed in slotsList order; jackpot slots are skipped so they show no
        /// number.
        /// </summary>
        protected override void SetSymbolValues()
        {
            if (currentData.hasSymbolValues)
            {
                for (int i = 0, slotsListCount = slotsList.Count; i < slotsListCount; i++)
                {
                    var slot = (ELNEVIA_GridSlot)slotsList[i];
                    if (!HnRController.JackpotSymbols.Contains(slot.Symbol))
                    {
                        slot.HighlightSlot(currentData.symbolValues[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Stops any running reveal and closes it through EndReveal before writing, so the routine
        /// cannot later change the slots this call sets. symbols and values are indexed by slot and
        /// need at least 25 entries.
        /// </summary>
        public void SetHnRToLastPlay(SymbolType[] symbols, int[] values, System.Action onEndReveal)
        {
            if (revealRoutine != null)
            {
                StopCoroutine(revealRoutine);
                EndReveal();
            }

            for (var step = 0; step < defaultRevealSlotSteps.Length; step++)
            {
                foreach (var slotIndex in defaultRevealSlotSteps[step])
                {
                    var value = values[slotIndex];
                    var symbol = symbols[slotIndex];

                    slotsList[slotIndex].SetSymbol(symbol);

                    if (HnRController.JackpotSymbols.Contains(symbol))
                    {
                        value = 0;
                    }

                    (slotsList[slotIndex] as ELNEVIA_GridSlot).HighlightSlot(value); //Hack for sticky appearing animation glitch
                    slotsList[slotIndex].AppearRaw();
                }
            }
        }

        /// <summary>
        /// Copies plays[0] into the grid and into startingSymbols. Every slot first shows its
        /// symbol with a zero prize. Stick symbols with a positive value are highlighted with that
        /// value (jackpots with 0 instead) and raised to the front layer. Jackpots are marked, and
        /// each stick symbol's slot is added to StickyCoin so later reveals leave it in place.
        /// </summary>
        public void SetGridEqualToFirstSpin(ELNEVIA_FreeplaysData data)
        {
            var firstPlayData = data.plays[0];
            startingSymbols = firstPlayData.symbols.ToList();

            for (int i = 0; i < slotsList.Count; i++)
            {
                ELNEVIA_GridSlot slot = slotsList[i] as ELNEVIA_GridSlot;
                var symbol = firstPlayData.symbols[i];

                slot.SetSymbol(symbol);
                slot.ShowPrize(0);

                if (HnRController.SymbolsToStick.Contains(symbol))
                {
                    slot.SetSymbol(symbol);


                    slot.ShowPrize(0);

                    if (firstPlayData.symbolValues[i] > 0)
                    {
                        slot.HighlightSlot(firstPlayData.symbolValues[i]);

                        if (HnRController.JackpotSymbols.Contains(symbol))
                        {
                            slot.HighlightSlot(0);
                        }

                        slot.SetSortingOrder(FRONT_LAYER_ORDER);
                    }

                    if (HnRController.JackpotSymbols.Contains(symbol))
                    {
                        slot.SetJackpot(symbol);
                    }

                    HnRController.StickyCoin.Add(slot);
                }
            }
        }
    }
}
