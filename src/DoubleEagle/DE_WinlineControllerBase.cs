/*
 * Shows winning lines on a grid with a prize display and a background fade. Before the intro it
 * fades the background in and sends non-winning slots to the background layer, unfocused; after
 * the intro it restores them and fades the background out. The prize timeline plays when winlines
 * show, unless a bonus is triggering, and it also decides when the intro counts as finished. When
 * winlines are built, a slot shared by several lines keeps only one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public abstract class DE_WinlineControllerBase<GRIDSLOT, GRIDSLOTSYMBOL> :
        AbstractWinlinesController<DE_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, DE_WinlineControllerData>
        where GRIDSLOT : DE_GridSlotBase
        where GRIDSLOTSYMBOL : DE_GridSlotSymbolBase
    {
        [SerializeField]
        protected DE_GridColumnBackgroundBehaviour gridBackgroundBehaviour;
        [SerializeField]
        protected PlayableDirector prizeDirector;
        [SerializeField]
        protected TMP_Text prizeText;

        /// <summary>
        /// Built once in Awake; it yields while the prize timeline is playing.
        /// </summary>
        protected WaitWhile waitPrizeDirector;

        protected const string backgroundLayer = "Background";
        protected const string defaultLayer = "Default";

        /// <summary>
        /// Slots that already own a visible frame, cleared and refilled each time winlines are
        /// built.
        /// </summary>
        List<DE_GridSlotBase> framesSlotList = new List<DE_GridSlotBase>();
   

        protected override void Awake()
        {
            base.Awake();

            waitPrizeDirector = new WaitWhile(() =>
            {
                return prizeDirector.state == PlayState.Playing;
            });

            // The prize text and the background fade start hidden until winlines show.
            prizeText.gameObject.SetActive(false);
            gridBackgroundBehaviour?.SetBackgroundFade(0f);
        }

        protected override void OnShowWinlines()
        {
            base.OnShowWinlines();

            // A bonus trigger shows no prize: the text is hidden and the prize timeline is not
            // started.
            if (Data.bonusTriggering)
            {
                prizeText.gameObject.SetActive(false);
                return;
            }

            prizeText.text = PulltabsUtility.FormatCash(TotalPrize, false);
            prizeDirector.Play();
        }

        protected override IEnumerator BeforeShowIntroWinlinesRoutine()
        {
            gridBackgroundBehaviour?.FadeBackgroundTo(1f, 0.25f);

            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(false);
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

            // The intro ends 0.2 seconds before the prize timeline does; with a duration of 3.0,
            // it counts as running while time is at most 2.8.
            return prizeDirector.time <= prizeDirector.duration - 0.2;
        }

        protected override IEnumerator AfterShowIntroWinlinesRoutine()
        {
            for (int i = 0; i < NonWinlineSlots.Count; i++)
            {
                NonWinlineSlots[i].SetFocused(true);
                NonWinlineSlots[i].SetLayer(defaultLayer);
            }


            // With no background behaviour this yields null, which waits a single frame.
            yield return gridBackgroundBehaviour?.FadeBackgroundTo(0f, 0.25f);
        }

        protected override IEnumerator SingleWinlineLoopRoutine(DE_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> winlineModule)
        {
            yield return base.SingleWinlineLoopRoutine(winlineModule);
        }

        protected override IEnumerator BeforeLoopRoutine()
        {
            // A half-second pause before the winline loop starts.
            yield return WaitForSecondsCustom.Get(0.5f, true, false);
        }

        protected override void OnEndWinlinesStarted()
        {
            base.OnEndWinlinesStarted();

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

            // Snaps the background fade to zero at once, unlike the timed fades around the intro.
            gridBackgroundBehaviour?.SetBackgroundFade(0f);
        }

        protected override void OnWinlinesBuilded()
        {
            base.OnWinlinesBuilded();

            framesSlotList.Clear();

            for (int i = 0; i < Winlines.Count; i++)
            {
                List<DE_FrameGridSlotBehaviour> lineFrames = Winlines[i].slotFrames;

                for (int j = 0; j < lineFrames.Count; j++)
                {
                    DE_FrameGridSlotBehaviour slotFrame = lineFrames[j];

                    // The first frame found for a slot stays active and later frames on the same
                    // slot are deactivated, so overlapping lines draw one frame per slot;
                    // List.Contains makes this a linear search for each frame.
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

            foreach (var winlineModule in Winlines)
            {
                // Pausing hides every frame of every winline at once and finishes without waiting.
                winlineModule.slotFrames.ForEach((DE_FrameGridSlotBehaviour slotFrame) => slotFrame.SetVisible(false));
            }

            yield break;
        }

    }
}
