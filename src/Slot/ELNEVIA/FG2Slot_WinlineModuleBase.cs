/*
 * Shows one winline. On Build it fills a prize text and assigns frames to the winning slots. For
 * non-scatter lines it also draws a LineRenderer through the slots of the line's coordinate
 * pattern, with a cap past each end. The intro and loop focus the winning slots, raise their
 * sorting order, show frames, trigger symbol animations and play the attached timeline. They then
 * wait until no slot is triggering and the timeline has stopped. Ending and killing reset
 * animations and sorting and hide frames and the prize text; killing also rewinds the timeline.
 * Frames pair with winning slots by index, so slotFrames needs at least as many entries as
 * winlineSlots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using Newtonsoft.Json;
using static PaytableValues.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Slot.ELNEVIA
{
    [RequireComponent(typeof(PlayableDirector), typeof(LineRenderer))]
    public abstract class FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlineModule<FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, FG2Slot_WinlineControllerData> where GRIDSLOT : FG2Slot_GridSlotBase where GRIDSLOTSYMBOL : FG2Slot_GridSlotSymbolBase
    {
        protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(FG2Slot_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>));

        /// <summary>
        /// Paired by index with winlineSlots. Frames beyond the winning count are deactivated by
        /// Build.
        /// </summary>
        [field: SerializeField]
        public List<FG2Slot_FrameGridSlotBehaviour> slotFrames { get; private set; } = new List<FG2Slot_FrameGridSlotBehaviour>();

        [SerializeField]
        protected float introAnimationEndDelay = 0.5f;

        [SerializeField]
        protected float loopAnimationEndDelay = 0.5f;

        [SerializeField]
        private Vector3 lineEndCapOffset = new Vector3(5f, 0f, 0f);

        protected WaitWhile waitSymbolsTriggering;

        /// <summary>
        /// Slots along the line pattern, in pattern order; refilled on each non-scatter Build.
        /// </summary>
        protected List<GRIDSLOT> lineSlots = new List<GRIDSLOT>(5);

        [SerializeField]
        protected TMP_Text prizeText;

        protected WaitWhile WaitWhilePlaying;

        protected const string defaultLayer = "Default";

        private PlayableDirector pDirector;

        private LineRenderer lineRender;

        protected override void Awake()
        {
            base.Awake();
            // True while any winning slot still reports isTriggering.
            waitSymbolsTriggering = new WaitWhile(delegate
            {
                for (int i = 0; i < winlineSlots.Count; i++)
                {
                    if (winlineSlots[i].isTriggering)
                    {
                        return true;
                    }
                }

                return false;
            });
            prizeText.gameObject.SetActive(false);
            pDirector = GetComponent<PlayableDirector>();
            // GameTime follows Time.timeScale, and with no extrapolation the timeline stops at its
            // end, so PlayingCheck then turns false.
            pDirector.timeUpdateMode = DirectorUpdateMode.GameTime;
            pDirector.extrapolationMode = DirectorWrapMode.None;
            lineRender = GetComponent<LineRenderer>();
            // World space, because the points come from the symbols' world positions.
            lineRender.useWorldSpace = true;
            WaitWhilePlaying = new WaitWhile(PlayingCheck);
        }

        /// <summary>
        /// Virtual so subclasses can change what WaitWhilePlaying waits for.
        /// </summary>
        protected virtual bool PlayingCheck()
        {
            return pDirector.state == PlayState.Playing;
        }

        public override void Build(List<GRIDSLOT> allSlots, WinlineData winlineData, Action onBeforeBuild = null, FG2Slot_WinlineControllerData data = default(FG2Slot_WinlineControllerData))
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);
            prizeText.text = PulltabsUtility.FormatCash(winlineData.prize);
            // Deactivates every frame so that none from a previous build stays on before the
            // current winning slots are set up.
            for (int i = 0; i < slotFrames.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(false);
            }

            for (int j = 0; j < winlineSlots.Count; j++)
            {
                slotFrames[j].Setup(winlineSlots[j]);
            }

            if (winlineData.IsScatter)
            {
                // Scatter wins get no line: the timeline is rewound and stopped, and lineSlots
                // keeps its previous contents.
                StopAnimation();
                return;
            }
            
            lineSlots.Clear();
            // If the line index is outside the pattern list, only an error is logged and the line
            // renderer is left unchanged.
            if(winlineData.line < data.lineMatchPattern.Count)
            {
                LineMatchPattern lineMatchPattern = data.lineMatchPattern[winlineData.line];
                for (int i = 0; i < lineMatchPattern.coordsList.Count; i++)
                {
                    Vector2Int coordinates = lineMatchPattern.coordsList[i];
                    for (int j = 0; j < allSlots.Count; j++)
                    {
                        GRIDSLOT gridSlot = allSlots[j];
                        // The first slot with matching coordinates is taken for each pattern
                        // point.
                        if (gridSlot.GetCoords() == coordinates)
                        {
                            gridSlot.ResetAnimation();
                            lineSlots.Add(gridSlot);
                            break;
                        }
                    }
                }
                // If any coordinate has no matching slot, drawing stops after the error is logged.
                if(lineSlots.Count != lineMatchPattern.coordsList.Count)
                {
                    logger.PLAYER_ERROR(GameLogCategory.GRID, "No Winline Match Pattern found for line:", winlineData.line);
                    return;
                }

                // Two extra points are added for the caps. With 5 line slots the renderer gets 7
                // points: index 0 is the last slot plus lineEndCapOffset, indices 1–5 are the
                // slots from last to first, and index 6 is the first slot minus the offset.
                int positionCount = lineSlots.Count + 2;
                lineRender.positionCount = positionCount;
                lineRender.SetPosition(0, lineSlots[lineSlots.Count - 1].SlotSymbol.position + lineEndCapOffset);
                lineRender.SetPosition(positionCount - 1, lineSlots[0].SlotSymbol.position - lineEndCapOffset);
                for (int slotCount = lineSlots.Count, j = 0; j < slotCount; j++)
                {
                    GRIDSLOT lineSlot = lineSlots[slotCount - 1 - j];
                    lineRender.SetPosition(j + 1, lineSlot.SlotSymbol.position);
                }
                return;
            }
            
            logger.ERROR(com.telbeno.common.log.LogCategory.SLOT_GAME_MECHANIC_PLATFORM, "Winline Line index is out of range");
        }

        protected override IEnumerator InternalIntroAnimation()
        {
            _ = (float)AbstractGameController.GetFloatSetting("Grid", "FrameTriggerInterval", 0);
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].SetFocused(true, false);
                // Raised by 2 during the intro and set back to offset 0 once the timeline stops.
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer("Default");
            }

            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }

            for (int j = 0; j < slotFrames.Count; j++)
            {
                // Only frames still active and within the winning slot count are shown and their
                // symbols triggered.
                if (slotFrames[j].gameObject.activeSelf && j < winlineSlots.Count)
                {
                    slotFrames[j].SetVisible(true);
                    winlineSlots[j].TriggerAnimation();
                }
            }

            // Symbols finish first, then the line timeline; both must end before the closing
            // delay.
            yield return waitSymbolsTriggering;
            yield return WaitWhilePlaying;
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].OffsetSortingOrder(0);
            }
            yield return WaitForSecondsCustom.Get(introAnimationEndDelay);
        }

        protected override IEnumerator InternalLoopAnimation()
        {
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                // Unlike the intro, the loop reactivates its frames, including ones the controller
                // deactivated as duplicates.
                slotFrames[i].gameObject.SetActive(value: true);
                slotFrames[i].SetVisible(true);
                winlineSlots[i].SetFocused(true, true);
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer("Default");
            }

            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }
            
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].TriggerAnimation();
            }
            
            // The prize text shows only while symbols are triggering.
            prizeText.gameObject.SetActive(true);

            yield return waitSymbolsTriggering;
            prizeText.gameObject.SetActive(false);
            yield return WaitWhilePlaying;

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                // The loop ends with ResetSortingOrder, whereas the intro sets offset 0.
                winlineSlots[i].ResetSortingOrder();
            }
            yield return WaitForSecondsCustom.Get(loopAnimationEndDelay);
        }

        protected override IEnumerator InternalEndAnimation()
        {
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetAnimation();
                winlineSlots[i].OffsetSortingOrder(0);
                // Only frames still active are hidden; deactivated duplicates are skipped.
                if (slotFrames[i].gameObject.activeSelf)
                {
                    slotFrames[i].SetVisible(false);
                }
            }

            prizeText.gameObject.SetActive(false);
            yield break;
        }

        protected override void InternalKill()
        {
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetAnimation();
                winlineSlots[i].OffsetSortingOrder(0);
                if (slotFrames[i].gameObject.activeSelf)
                {
                    slotFrames[i].SetVisible(false);
                }
            }

            prizeText.gameObject.SetActive(false);
            // Killing also rewinds and stops the line timeline, which InternalEndAnimation does
            // not do.
            StopAnimation();
        }

        public virtual void PlayAnimation()
        {
            // Rewinds first so that each play starts from time 0.
            StopAnimation();
            pDirector.Play();
            pDirector.SetSpeed(1f);
        }

        public virtual void StopAnimation()
        {
            // Evaluating at time 0 applies the timeline's first frame before stopping, so its
            // visuals rest in their start state.
            pDirector.time = 0.0;
            pDirector.Evaluate();
            pDirector.Stop();
        }
    }
}
