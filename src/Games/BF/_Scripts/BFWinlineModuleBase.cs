/*
 * Presents one winline of a BF grid. Build records the winning slots, fills the prize text and
 * binds a frame to each winning slot; for a payline, it also traces a LineRenderer through the
 * line's slots with end caps. The intro focuses the winning symbols, lifts their sorting order,
 * starts the timeline and win sound and triggers the symbols. It then waits until no symbol is
 * triggering and the timeline is done, restores the order and pauses. The loop repeats this with
 * the prize text shown. The end and kill stages reset symbols and hide frames, and kill also stops
 * the timeline and sound.
 */
using static PaytableValues.Logic;
using System;
using System.Collections;
using System.Collections.Generic;
using com.telbeno.common.log;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Utility = _Core._Scripts.Utility;

namespace Games.BF._Scripts
{
    [RequireComponent(typeof(PlayableDirector), typeof(LineRenderer))]
    public abstract class BFWinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlineModule<BFWinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, BFWinlineControllerData>
        where GRIDSLOT : BFGridSlotBase
        where GRIDSLOTSYMBOL : BFGridSlotSymbolBase
    {
        /// <summary>
        /// Pause after the intro waits finish, in seconds; the loop delay below works the same way
        /// for the loop.
        /// </summary>
        [SerializeField] protected float introAnimationEndDelay = 0.5f;
        [SerializeField] protected float loopAnimationEndDelay = 0.5f;
        /// <summary>
        /// Frames pair with winning slots by index, so Build needs at least as many frames as
        /// winning slots.
        /// </summary>
        [field: SerializeField] public List<BFFrameGridSlotBehaviour> slotFrames { get; private set; } = new List<BFFrameGridSlotBehaviour>();
        
        protected static readonly ILog logger = LoggerFactory.getLogger(typeof(BFWinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>));
        /// <summary>
        /// Keeps waiting while any winning slot still reports isTriggering.
        /// </summary>
        protected WaitWhile waitSymbolsTriggering;
        [SerializeField] protected TMP_Text prizeText;
        [SerializeField] protected CustomAudioClip m_NormalWinSfx;
        
        /// <summary>
        /// Slots along the payline in pattern order.
        /// </summary>
        protected List<GRIDSLOT> lineSlots = new List<GRIDSLOT>(5);
        /// <summary>
        /// Waits while the timeline is playing and has not reached its duration.
        /// </summary>
        protected WaitWhile WaitWhilePlaying;
        protected const string defaultLayer = "Default";
        
        /// <summary>
        /// Added beyond each end so the drawn line extends past the outer symbols.
        /// </summary>
        [SerializeField] private Vector3 lineEndCapOffset = new Vector3(5f, 0f, 0f);
        private PlayableDirector pDirector;
        private LineRenderer lineRender;
        private AudioPoolObject audioPool;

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
            
            pDirector = GetComponent<PlayableDirector>();
            pDirector.timeUpdateMode = DirectorUpdateMode.GameTime;
            // With Hold, the director can remain in the Playing state at its last frame, which is
            // why PlayingCheck also compares time with duration.
            pDirector.extrapolationMode = DirectorWrapMode.Hold;
            
            lineRender = GetComponent<LineRenderer>();
            // World space matches the symbol transform positions that Build feeds in.
            lineRender.useWorldSpace = true;
            
            WaitWhilePlaying = new WaitWhile(PlayingCheck);
        }

        protected virtual bool PlayingCheck() => pDirector.state == PlayState.Playing && pDirector.time < pDirector.duration;

        public override void Build(List<GRIDSLOT> allSlots, WinlineData winlineData, Action onBeforeBuild = null, BFWinlineControllerData data = default)
        {
            base.Build(allSlots, winlineData, onBeforeBuild, data);

            prizeText.text = PulltabsUtility.FormatCash(winlineData.prize);
            
            // Every frame is hidden first; the next loop then binds frame i to winning slot i.
            for (int i = 0; i < slotFrames.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].Setup(winlineSlots[i]);
            }

            // Scatter wins draw no line: the timeline is rewound and stopped, and Build ends here.
            if (winlineData.IsScatter)
            {
                StopAnimation();
                return;
            }

            lineSlots.Clear();
            // An out-of-range line index logs an error and skips the drawing.
            if (winlineData.line < data.lineMatchPattern.Count)
            {
                LineMatchPattern lineMatchPattern = data.lineMatchPattern[winlineData.line];
                // For each pattern coordinate, finds the first grid slot at those coords and
                // resets its animation; a coordinate with no matching slot adds nothing.
                for (var i = 0; i < lineMatchPattern.coordsList.Count; i++)
                {
                    var coords = lineMatchPattern.coordsList[i];
                    for (var j = 0; j < allSlots.Count; j++)
                    {
                        var slot = allSlots[j];
                        if (slot.GetCoords() != coords)
                        {
                            continue;
                        }
                        slot.ResetAnimation();
                        lineSlots.Add(slot);
                        break;
                    }
                }

                // If a slot is missing, lineSlots falls short; an error is logged and the line is
                // not drawn.
                if (lineSlots.Count != lineMatchPattern.coordsList.Count)
                {
                    logger.PLAYER_ERROR(GameLogCategory.GRID, "No Winline Match Pattern found for line:", winlineData.line);
                    return;
                }
                
                // Two extra points for the end caps. With 5 slots there are 7 positions: index 0
                // is the last slot plus the cap offset, 1 to 5 are the slots in reverse order, and
                // 6 is the first slot minus the offset.
                var positionCount = lineSlots.Count + 2;
                lineRender.positionCount = positionCount;
                lineRender.SetPosition(0, lineSlots[lineSlots.Count - 1].SlotSymbol.position + lineEndCapOffset);
                lineRender.SetPosition(positionCount - 1, lineSlots[0].SlotSymbol.position - lineEndCapOffset);
                for (var i = 0; i < lineSlots.Count; i++)
                {
                    var slot = lineSlots[lineSlots.Count - 1 - i];
                    lineRender.SetPosition(i + 1, slot.SlotSymbol.position);
                }
                return;
            }
            logger.ERROR(LogCategory.ANIMATION, "Winline Line index is out of range");
        }

        private bool ShouldWaitForAllSymbols()
        {
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                if (winlineSlots[i].isTriggering)
                {
                    return true;
                }
            }

            return false;
        }

        protected override IEnumerator InternalIntroAnimation()
        {
            var frameInterval = AbstractGameController.GetFloatSetting("Grid", "FrameTriggerInterval");
            // The prize text stays hidden during the intro; the loop shows it.
            prizeText.gameObject.SetActive(false);
            // Winning slots are focused and lifted two sorting steps while they animate.
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].SetFocused(true, false);
                winlineSlots[i].OffsetSortingOrder(2);
            }
            PlayAnimation();

            // Only frames that are still active show and trigger their slot, so a slot whose frame
            // was deactivated as a duplicate doesn't animate in the intro. The index bound skips
            // frames beyond the winning slots.
            for (int i = 0; i < slotFrames.Count; i++)
            {
                if (slotFrames[i].gameObject.activeSelf && i < winlineSlots.Count)
                {
                    slotFrames[i].SetVisible(true);
                    WinlineSlots[i].TriggerAnimation();
                }
            }

            // Waits for all symbols and then for the timeline, so the longer of the two sets the
            // pace.
            yield return waitSymbolsTriggering;
            //Wait until Director is not playing
            yield return WaitWhilePlaying;
            // An offset of 0 drops the raised order back.
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].OffsetSortingOrder(0);
            }

            yield return Utility.WaitForSecondsCustom.Get(introAnimationEndDelay);
        }

        protected override IEnumerator InternalLoopAnimation()
        {
            // Unlike the intro, the loop reactivates every frame, including duplicates, and
            // triggers every winning slot.
            prizeText.gameObject.SetActive(true);
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                slotFrames[i].gameObject.SetActive(true);
                slotFrames[i].SetVisible(true);
                winlineSlots[i].SetFocused(true, true);
                winlineSlots[i].OffsetSortingOrder(2);
            }
            PlayAnimation();

            for (int i = 0; i < winlineSlots.Count; i++)
            {
                WinlineSlots[i].TriggerAnimation();
            }

            yield return waitSymbolsTriggering;
            //Wait until Director is not playing
            yield return WaitWhilePlaying;
            // The loop restores order with ResetSortingOrder, where the intro uses an offset of 0.
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetSortingOrder();
            }

            yield return Utility.WaitForSecondsCustom.Get(loopAnimationEndDelay);
        }

        protected override IEnumerator InternalEndAnimation()
        {
            // The end stage resets symbols and hides only active frames; the timeline is not
            // stopped here.
            for (int i = 0; i < winlineSlots.Count; i++)
            {
                winlineSlots[i].ResetAnimation();
                winlineSlots[i].OffsetSortingOrder(0);
                if (slotFrames[i].gameObject.activeSelf)
                {
                    slotFrames[i].SetVisible(false);
                }
            }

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
            
            // Kill also rewinds and stops the timeline and the win sound.
            StopAnimation();
        }

        public virtual void PlayAnimation()
        {
            // Stops first, so a replay restarts from time 0 and the earlier sound is stopped.
            StopAnimation();
            pDirector.Play();
            // The source handle is kept so StopAnimation can stop this sound later.
            audioPool = Singleton<SoundManager>.Instance.PlayTimeline(m_NormalWinSfx);
            pDirector.SetSpeed(1f);
        }

        public virtual void StopAnimation()
        {
            Singleton<SoundManager>.Instance.StopSource(audioPool);
            // Rewinding and evaluating before Stop leaves the objects driven by the timeline
            // showing its first frame.
            pDirector.time = 0;
            pDirector.Evaluate();
            pDirector.Stop();
        }
    }
}
