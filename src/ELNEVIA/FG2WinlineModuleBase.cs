/*
 * Shows one winning line on the grid. Build formats the prize and prepares a frame per winning
 * slot. For non-scatter wins it also looks up the line's coordinate pattern, collects the matching
 * slots and lays a LineRenderer polyline through them. The intro, loop, end and kill overrides
 * then highlight slots, show frames and prize text, and play or rewind the PlayableDirector
 * timeline. Each highlight waits until every slot has stopped triggering and the timeline has
 * reached its end.
 */
using static PaytableValues.Logic;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using _Core._Scripts.Utility;

namespace ELNEVIA
{
    [RequireComponent(typeof(PlayableDirector), typeof(LineRenderer))]
    public abstract class FG2WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlineModule<FG2WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, ELNEVIA_WinlineControllerData>
        where GRIDSLOT : ELNEVIA_GridSlotBase
        where GRIDSLOTSYMBOL : ELNEVIA_GridSlotSymbolBase
    {
        /// <summary>
        /// Holds while any winline slot still reports isTriggering.
        /// </summary>
        protected WaitWhile waitSymbolsTriggering;

        [SerializeField]
        protected TMP_Text prizeText;

        /// <summary>
        /// Matched to winlineSlots by index, so there must be at least as many frames as winning
        /// slots.
        /// </summary>
        [field: SerializeField] public List<ELNEVIA_FrameGridSlotBehaviour> slotFrames { get; private set; } = new List<ELNEVIA_FrameGridSlotBehaviour>();

        [SerializeField]
        protected float introAnimationEndDelay = 0.5f;

        [SerializeField]
        protected float loopAnimationEndDelay = 0.5f;

        /// <summary>
        /// Pushes the two end points of the line out along X, past the outer symbols.
        /// </summary>
        [SerializeField]
        private Vector3 lineEndCapOffset = new Vector3(5, 0, 0);

        /// <summary>
        /// Slots along the drawn line, in pattern order. Build refills the list for each
        /// non-scatter win.
        /// </summary>
        protected List<GRIDSLOT> lineSlots = new List<GRIDSLOT>(5);

        protected WaitWhile WaitWhilePlaying;

        protected const string defaultLayer = "Default";

        private PlayableDirector pDirector;
        private LineRenderer lineRender;

        protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(FG2WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>));

        protected override void Awake()
        {
            base.Awake();

            waitSymbolsTriggering = new WaitWhile(() =>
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
            // The timeline runs on the audio DSP clock. Hold keeps its last frame showing after it
            // ends.
            pDirector.timeUpdateMode = DirectorUpdateMode.DSPClock;
            pDirector.extrapolationMode = DirectorWrapMode.Hold;

            lineRender = GetComponent<LineRenderer>();
            lineRender.useWorldSpace = true;

            WaitWhilePlaying = new WaitWhile(PlayingCheck);
        }

        /// <summary>
        /// Checking the time ends the wait at the timeline's end even though Hold keeps it from
        /// stopping there.
        /// </summary>
        protected virtual bool PlayingCheck()
        {
            return pDirector.state == PlayState.Playing && pDirector.time < pDirector.duration;
        }

        public override void Build(List<GRIDSLOT> allSlots, WinlineData winlineData, Action onBeforeBuild = null, ELNEVIA_WinlineControllerData data = default(ELNEVIA_WinlineControllerData))
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);

            prizeText.text = PulltabsUtility.FormatCash(winlineData.prize, false);

            // Every frame is hidden first, then one is set up for each winning slot. Frames beyond
            // the winning slots stay hidden.
            for (int i = 0; i < slotFrames.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].Setup(winlineSlots[i]);
            }

            // A scatter win only rewinds the timeline and draws no line.
            if (winlineData.IsScatter)
            {
                StopAnimation();
                return;
            }

            lineSlots.Clear();

            if (winlineData.line < data.lineMatchPattern.Count)
            {
                LineMatchPattern lMatchPattern = data.lineMatchPattern[winlineData.line];
                for (int i = 0; i < lMatchPattern.coordsList.Count; i++)
                {
                    Vector2Int coord = lMatchPattern.coordsList[i];
                    // Linear search that takes the first slot with matching coordinates and resets
                    // its animation.
                    for (int j = 0; j < allSlots.Count; j++)
                    {
                        GRIDSLOT slot = allSlots[j];
                        if (slot.GetCoords() == coord)
                        {
                            slot.ResetAnimation();
                            lineSlots.Add(slot);
                            break;
                        }
                    }
                }

                // If any pattern coordinate had no slot, the error is logged and the line
                // positions are left as they were.
                if (lineSlots.Count != lMatchPattern.coordsList.Count)
                {
                    logger.PLAYER_ERROR(GameLogCategory.HARDWARE, "No Winline Match Pattern found for line:", winlineData.line);
                    return;
                }

                // The slots plus two end caps. For 5 slots there are 7 points: point 0 is the last
                // slot plus the offset, points 1 to 5 run from the last slot to the first, and
                // point 6 is the first slot minus the offset.
                var positionCount = lineSlots.Count + 2;
                lineRender.positionCount = positionCount;
                lineRender.SetPosition(0, lineSlots[lineSlots.Count - 1].SlotSymbol.position + lineEndCapOffset);
                lineRender.SetPosition(positionCount - 1, lineSlots[0].SlotSymbol.position - lineEndCapOffset);
                for (var i = lineSlots.Count; 0 < i; --i)
                {
                    var slot = lineSlots[i - 1];
                    lineRender.SetPosition(lineSlots.Count - i + 1, slot.SlotSymbol.position);
                }
            }
            else
            {
                logger.ERROR(com.telbeno.common.log.LogCategory.LOGIC, "Winline Line index is out of range");
            }
        }

        /// <summary>
        /// Focuses the winning slots, raises their sorting order by 2 and moves them to the Default
        /// layer. It then plays the timeline unless the win is a scatter, and triggers slots that
        /// have an active frame. It waits for the symbols and then the timeline, drops the offset
        /// and waits introAnimationEndDelay.
        /// </summary>
        protected override IEnumerator InternalIntroAnimation()
        {
            float frameInterval = AbstractGameController.GetFloatSetting("Grid", "FrameTriggerInterval", 0);

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].SetFocused(true);
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer(defaultLayer);
            }

            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }

            for (int i = 0; i < slotFrames.Count; i++)
            {
                // Only frames left active by Build and matched to a winning slot are shown and
                // trigger their slot.
                if (slotFrames[i].gameObject.activeSelf && i < winlineSlots.Count)
                {
                    slotFrames[i].SetVisible(true);
                    WinlineSlots[i].TriggerAnimation();
                }
            }

            yield return waitSymbolsTriggering;

            yield return WaitWhilePlaying;

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].OffsetSortingOrder(0);
            }

            yield return WaitForSecondsCustom.Get(introAnimationEndDelay);
        }

        /// <summary>
        /// Unlike the intro, this activates the frame of every winning slot and focuses each slot
        /// with a second true argument. The prize text shows only while the symbols are triggering.
        /// </summary>
        protected override IEnumerator InternalLoopAnimation()
        {
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(true);
                slotFrames[i].SetVisible(true);
                winlineSlots[i].SetFocused(true, true);
                winlineSlots[i].OffsetSortingOrder(2);
                winlineSlots[i].SetLayer(defaultLayer);
            }

            if (!winlineData.IsScatter)
            {
                PlayAnimation();
            }

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                WinlineSlots[i].TriggerAnimation();
            }

            prizeText.gameObject.SetActive(true);

            yield return waitSymbolsTriggering;

            prizeText.gameObject.SetActive(false);

            yield return WaitWhilePlaying;

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetSortingOrder();
            }

            yield return WaitForSecondsCustom.Get(loopAnimationEndDelay);
        }

        /// <summary>
        /// Clears the slot highlights, frames and prize text. Unlike InternalKill, it leaves the
        /// timeline as it is.
        /// </summary>
        protected override IEnumerator InternalEndAnimation()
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
            yield break;
        }

        /// <summary>
        /// Same clean-up as InternalEndAnimation, plus a rewind of the timeline to its first frame.
        /// </summary>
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

            StopAnimation();
        }

        /// <summary>
        /// Rewinds first, so every play starts at time 0 at normal speed.
        /// </summary>
        public virtual void PlayAnimation()
        {
            StopAnimation();
            pDirector.Play();
            pDirector.SetSpeed(1);
        }

        /// <summary>
        /// Setting the time to 0 and evaluating before Stop puts the bound objects back in their
        /// first-frame pose rather than the held last frame.
        /// </summary>
        public virtual void StopAnimation()
        {
            pDirector.time = 0;
            pDirector.Evaluate();
            pDirector.Stop();
        }
    }

}
