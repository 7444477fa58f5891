/*
 * Specializes the winline controller for this slot. When winlines are built, it keeps at most one
 * active frame per grid slot across all winlines. On showing, it writes the total prize into a
 * text and plays a prize timeline, unless a bonus is triggering. The intro counts as running until
 * the prize timeline is within 0.2 s of its end, except during bonus triggering, where the base
 * rule applies. Pausing only hides the frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using QuavoVia.Easing;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Slot.ELNEVIA
{
    /// <summary>
    /// Base controller for ELNEVIA winlines. During the intro it dims the non-winning slots, keeps one
    /// frame per slot, and plays the total-prize timeline.
    /// </summary>
    public abstract class FG2Slot_WinlineControllerBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlinesController<FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, FG2Slot_WinlineControllerData> where GRIDSLOT : FG2Slot_GridSlotBase where GRIDSLOTSYMBOL : FG2Slot_GridSlotSymbolBase
    {
        [SerializeField]
        protected PlayableDirector prizeDirector;

        [SerializeField]
        protected TMP_Text prizeText;

        protected WaitWhile waitPrizeDirector;

        protected const string backgroundLayer = "Background";

        protected const string defaultLayer = "Default";

        /// <summary>
        /// Grid slots that already have an active frame; rebuilt on every OnWinlinesBuilded.
        /// </summary>
        private List<FG2Slot_GridSlotBase> framesSlotList = new List<FG2Slot_GridSlotBase>();

        protected override void Awake()
        {
            base.Awake();
            waitPrizeDirector = new WaitWhile(() => prizeDirector.state == PlayState.Playing);
            // Starts hidden; the bonus-triggering path in OnShowWinlines also hides it.
            prizeText.gameObject.SetActive(false);
        }

        protected override IEnumerator BeforeLoopRoutine()
        {
            // A fixed half-second pause before the loop begins.
            yield return WaitForSecondsCustom.Get(0.5f);
        }

        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();

            // Winning slots are refocused without a transition, so focus is on at once.
            for (int i = 0; i < AllWinlineSlots.Count; i++)
            {
                AllWinlineSlots[i].SetFocused(true, false);
            }
        }

        protected override void OnEndWinlinesFinished()
        {
            base.OnEndWinlinesFinished();

            // Same immediate refocus of every winning slot as when ending starts.
            for (int i = 0; i < AllWinlineSlots.Count; i++)
            {
                AllWinlineSlots[i].SetFocused(true, false);
            }
        }

        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();

            // Cleared first so that slots claimed in an earlier build don't suppress this build's
            // frames.
            framesSlotList.Clear();
            foreach (FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> winline in Winlines)
            {
                List<FG2Slot_FrameGridSlotBehaviour> slotFrames = winline.slotFrames;
                for (int j = 0; j < slotFrames.Count; j++)
                {
                    FG2Slot_FrameGridSlotBehaviour slotFrame = slotFrames[j];
                    // When winlines share a slot, the first winline's frame stays and later ones
                    // are deactivated. For example, if winlines A and B both pass through slot
                    // (2,1), only A's frame stays active there.
                    if (framesSlotList.Contains(slotFrame.slotRef))
                    {
                        slotFrame.gameObject.SetActive(value: false);
                        continue;
                    }

                    framesSlotList.Add(slotFrame.slotRef);
                }
            }
        }

        protected override IEnumerator PauseWinlinesRoutine(bool animated)
        {
            foreach (FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> winline in Winlines)
            {
                // Frames stay active but invisible, so the module's activeSelf checks still
                // include them.
                winline.slotFrames.ForEach(delegate(FG2Slot_FrameGridSlotBehaviour slotFrame)
                {
                    slotFrame.SetVisible(false);
                });
            }

            yield break;
        }

        protected override void OnShowWinlines()
        {
            base.OnShowWinlines();

            // While a bonus is triggering, the prize text stays hidden and the prize timeline is
            // not played.
            if (this.Data.bonusTriggering)
            {
                this.prizeText.gameObject.SetActive(false);
                return;
            }
            
            prizeText.text = PulltabsUtility.FormatCash(base.TotalPrize);
            
            prizeDirector.Play();
        }

        protected override IEnumerator BeforeShowIntroWinlinesRoutine()
        {
            // Non-winning slots drop to the Background layer and fade out of focus.
            // AfterShowIntroWinlinesRoutine restores both.
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(false, true);
                NonWinlineSlots[i].SetLayer(backgroundLayer);
            }

            yield break;
        }
        
        protected override bool IntroIsRunning()
        {
            if (Data.bonusTriggering)
            {
                return base.IntroIsRunning();
            }
            
            // For example, with a 3 s prize timeline the intro counts as running until time passes
            // 2.8 s.
            return prizeDirector.time <= prizeDirector.duration - 0.2;
        }

        protected override IEnumerator AfterShowIntroWinlinesRoutine()
        {
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(true, true);
                NonWinlineSlots[i].SetLayer(defaultLayer);
            }

            yield return null;
        }

        /// <summary>
        /// An empty virtual hook that yields one frame.
        /// </summary>
        protected virtual IEnumerator OutroRoutine()
        {
            yield return null;
        }
    }
}
