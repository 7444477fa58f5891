/*
 * Drives the winline presentation for a BF grid on top of AbstractWinlinesController. When
 * winlines are shown, it plays the cabinet line-win lights. Unless a bonus is triggering, it also
 * shows the total prize and plays the prize timeline, whose progress decides when the intro is
 * done. Non-winning slots are unfocused before the intro and refocused after it, and both end
 * stages refocus every winline slot. After the winlines are built, duplicate frames are hidden so
 * each slot keeps one frame, and pausing hides the frames of every module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Utility = _Core._Scripts.Utility;

namespace Games.BF._Scripts
{
    public abstract class BFWinlineControllerBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlinesController<BFWinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, BFWinlineControllerData> where GRIDSLOT : BFGridSlotBase where GRIDSLOTSYMBOL : BFGridSlotSymbolBase
    {
        /// <summary>
        /// Timeline for the total-prize reveal. OnShowWinlines starts it and IntroIsRunning reads
        /// its time.
        /// </summary>
        [SerializeField] protected PlayableDirector prizeDirector;
        [SerializeField] protected TMP_Text prizeText;
        
        /// <summary>
        /// Created in Awake; it keeps waiting while prizeDirector reports Playing.
        /// </summary>
        protected WaitWhile waitPrizeDirector;
        protected const string backgroundLayer = "Background";
        protected const string defaultLayer = "Default";
        
        /// <summary>
        /// Slots that already own a visible frame; rebuilt on each OnWinlinesBuilded.
        /// </summary>
        private readonly List<BFGridSlotBase> framesSlotList = new List<BFGridSlotBase>();
        
        protected override void Awake()
        {
            base.Awake();
            waitPrizeDirector = new WaitWhile(() => prizeDirector.state == PlayState.Playing);

            // The prize text starts hidden until a winline show reveals it.
            if (prizeText != null)
            {
                prizeText.gameObject.SetActive(false);
            }
        }

        protected override void OnShowWinlines()
        {
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Line_Win");
            base.OnShowWinlines();
            
            // During a bonus trigger, no prize text or timeline is shown, and IntroIsRunning falls
            // back to the base check.
            if (Data.bonusTriggering)
            {
                prizeText.gameObject.SetActive(false);
                return;
            }
            
            prizeText.gameObject.SetActive(true);
            prizeText.text = PulltabsUtility.FormatCash(TotalPrize);
            prizeDirector.Play();
        }

        protected override IEnumerator BeforeShowIntroWinlinesRoutine()
        {
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(false, true);
            }
            
            yield break;
        }

        protected override bool IntroIsRunning()
        {
            if (Data.bonusTriggering)
            {
                return base.IntroIsRunning();
            }

            // The intro counts as finished 0.2 s before the timeline ends: with a 3 s timeline, it
            // ends once time passes 2.8 s.
            return prizeDirector.time <= prizeDirector.duration - 0.2;
        }

        protected override IEnumerator AfterShowIntroWinlinesRoutine()
        {
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(true, true);
            }
            // The prize text hides once the intro is over, before looping starts.
            prizeText.gameObject.SetActive(false);
            
            yield return null;
        }

        protected override IEnumerator SingleWinlineLoopRoutine(BFWinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> winlineModule)
        {
            yield return base.SingleWinlineLoopRoutine(winlineModule);
        }

        protected override IEnumerator BeforeLoopRoutine()
        {
            // Half-second pause before the winline loop begins.
            yield return Utility.WaitForSecondsCustom.Get(0.5f);
        }

        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();
            
            // The start and the finish of the end stage both refocus every winline slot.
            for (int i = 0; i < AllWinlineSlots.Count; i++)
            {
                AllWinlineSlots[i].SetFocused(true, false);
            }
        }
        protected override void OnEndWinlinesFinished()
        {
            base.OnEndWinlinesFinished();

            for (int i = 0; i < AllWinlineSlots.Count; i++)
            {
                AllWinlineSlots[i].SetFocused(true, false);
            }
        }

        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();

            // Cleared on each build so slots from an earlier result don't count.
            framesSlotList.Clear();
            for (int i = 0; i < Winlines.Count; i++)
            {
                var slotFrames = Winlines[i].slotFrames;
                for (int j = 0; j < slotFrames.Count; j++)
                {
                    var slotFrame = slotFrames[j];
                    if (framesSlotList.Contains(slotFrame.slotRef))
                    {
                        slotFrame.gameObject.SetActive(false);
                    }
                    else
                    {
                        framesSlotList.Add(slotFrame.slotRef);
                    }
                }
            }
        }

        protected override IEnumerator PauseWinlinesRoutine(bool animated)
        {
            // Pausing hides frames only; the timelines and symbol animations are left running as
            // they are.
            foreach (var winlineModule in Winlines)
            {
                winlineModule.slotFrames.ForEach(slotFrame => slotFrame.SetVisible(false));
            }
            
            yield break;
        }
    }
}
