/*
 * Runs a bonus round that plays an intro timeline, replays a list of plays from the round's data
 * on a bonus grid, and then collects the prizes of the symbols that stayed on the grid, one slot
 * at a time. Setup starts StartSetupRoutine, which reads the current grid data, shows the first
 * spin and plays the transition timeline. When that timeline stops, MainRoutine runs the plays and
 * the prize tally, then runs InvokeBeforeBonusEnd for the end popup and the return to the main
 * grid. Skip can cut MainRoutine short at any point and goes straight to the same ending. The play
 * counter is shared through infoPanel and OnPlaysValueChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts;
using _Core._Scripts.Utility;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using DG.Tweening;
using Games.WFD2._Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.WFD2._Scripts
{
    public class WFD_DragonTreasureController : BonusBase
    {
        /// <summary>
        /// Raised when the transition timeline stops after FinishPopup resumed it, just before the
        /// POPUP control context is exited.
        /// </summary>
        public event Action EvtPopupFinished;
        /// <summary>
        /// Receives (currentPlaysCount, maxPlaysCount) whenever the counter is set up, incremented
        /// or reset.
        /// </summary>
        public event Action<int, int> OnPlaysValueChangedEvent;

        [Header("Grid")]
        [SerializeField] private WFD_DragonTreasureGrid grid;
        [SerializeField] private WFD_Grid mainGrid;
        [SerializeField] private GameObject[] mainGridObjs;
        [SerializeField] private GameObject[] bonusGridObjs;
        [SerializeField] private CanvasGroup bonusObjects;
        [SerializeField] private GameObject GridObject;
        [SerializeField] private GameObject Logo;
        /// <summary>
        /// Set to 0 in StartSetupRoutine and ResetPlaysCounts, and raised by one for each play
        /// MainRoutine starts.
        /// </summary>
        [SerializeField] private int currentPlaysCount;
        [field: SerializeField] public InfoPanelBase infoPanel { get; private set; }
        /// <summary>
        /// Only reported to the info panel and listeners as the total; MainRoutine's loop is
        /// bounded by the play data's PlaysCount, not by this value.
        /// </summary>
        [SerializeField] private int maxPlaysCount = 3;
        private CabinetLightController cabinetLightController;
        [Header("Timelines")]
        [SerializeField] private WFD_CharacterAnimation dragonAnimator;
        [SerializeField] private GameObject timelineObjects;
        [SerializeField] private PlayableDirector tapToStartPopTimeline;
        [SerializeField] private PlayableDirector transitionTimeline;
        [SerializeField] private PlayableDirector exitTimeline;
        [SerializeField] private TextMeshProUGUI totalPrizeText;
        [SerializeField] private TextMeshProUGUI totalPrizeShadowText;
        [SerializeField] private TextMeshProUGUI bangUpText;
        [SerializeField] private Transform WinTextAnchor;
        [SerializeField] private float moveTextDuration;
        [SerializeField] private ImageButton skipButton;
        [SerializeField] private float transitionDelay;
        [Header("SFX")]
        [SerializeField] private CustomAudioClip welcomePopupCustomAudioClip;
        [SerializeField] private CustomAudioClip retrieggerPopupCustomAudioClip;
        [SerializeField] private CustomAudioClip skipCustomAudioClip;
        [SerializeField] private CustomAudioClip freeSpinIncrementCustomAudioClip;
        [SerializeField] private CustomAudioClip freeSpinDecrementCustomAudioClip;
        [SerializeField] private CustomAudioClip popOutCustomAudioClip;
        [SerializeField] private CustomAudioClip winCollectionSFX;
        protected WFD_GameController gameController => Singleton<AbstractGameController>.InstanceAs<WFD_GameController>();
        [SerializeField] private TextMeshProUGUI winUpToText;
        [SerializeField] private TextMeshProUGUI miniText;
        [SerializeField] private TextMeshProUGUI minorText;
        [SerializeField] private TextMeshProUGUI majorText;
        [SerializeField] private TextMeshProUGUI grandText;
        [SerializeField] private GameObject endBonusPopup;
        /// <summary>
        /// True only while a play containing a WFD_Egg symbol is spinning; MainRoutine clears it
        /// once that spin ends.
        /// </summary>
        bool hasRedEgg;
        public bool HasRedEgg => hasRedEgg;

        /// <summary>
        /// Index in the play's symbol array of the last WFD_Egg found, or -1; unlike hasRedEgg it
        /// keeps its value after the spin until the next MainRoutine starts.
        /// </summary>
        private int redEggIndex = -1;
        public int RedEggIndex => redEggIndex;
        public WFD_FreeplaysData FreeplaysData => wfdFreeplaysData;
        public WFD_GridData GridData => gridData;

        WFD_GridData gridData;
        WaitWhile gridRevealWait;
        Coroutine mainRoutine;
        WFD_FreeplaysData wfdFreeplaysData;
        /// <summary>
        /// Set by Skip and cleared by StartSetupRoutine; both loops in MainRoutine check it before
        /// each step.
        /// </summary>
        bool isSkipped;

        protected override void Start()
        {
            base.Start();
            bangUpText.gameObject.SetActive(false);
            cabinetLightController=Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController;
            // Holds until the grid reaches WaitingWinLineLoopFinish or WaitingToPlayNewSpin.
            gridRevealWait = new WaitWhile(() => grid.CurrentState != GridState.WaitingWinLineLoopFinish && grid.CurrentState != GridState.WaitingToPlayNewSpin);
            // Removing existing listeners first leaves Skip as the button's only handler.
            skipButton.onClick.RemoveAllListeners();
            skipButton.onClick.AddListener(Skip);
        }

        /// <summary>
        /// Disables the button and stops MainRoutine if it has been started, then shows the final
        /// result through SkipRoutine.
        /// </summary>
        private void Skip()
        {
            skipCustomAudioClip.Play();
            isSkipped = true;
            SetSkipButtonDisable(true);
            if (mainRoutine != null)
            {
                StopCoroutine(mainRoutine);
            }
            StartCoroutine(SkipRoutine());
        }

        public override void Setup()
        {
            StartCoroutine(StartSetupRoutine());
        }

        System.Collections.IEnumerator SkipRoutine()
        {
            // Cancels any running reveal, then sets the grid straight to the last spin's layout
            // and shows the inherited prize as the total win.
            grid.CancelReveal();
            grid.SetGridToLastSpin(FreeplaysData);
            infoPanel.SetTotalWin(prize);
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true, false);
            yield return InvokeBeforeBonusEnd();
        }

        /// <summary>
        /// Plays the dragon transition, waits 1 s, plays the treasure transition, and waits 0.5 s
        /// more before reading the round data.
        /// </summary>
        System.Collections.IEnumerator StartSetupRoutine()
        {
            dragonAnimator.PlayDragonTreasureTransition(null);
            yield return YieldInstructionUtility.RequestWaitForSeconds(1f, true, false);
            dragonAnimator.PlayTreasureTransition();

            yield return YieldInstructionUtility.RequestWaitForSeconds(0.5f, true, false);
            // currentData must be a WFD_GridData here, since gridData is used without a null check
            // on the next lines.
            gridData = gameController.currentData as WFD_GridData;
            dragonAnimator.PlayTreasureIdle();
            // Cleared first so that a round without freeplay data leaves it null, which makes
            // MainRoutine call Skip at once.
            wfdFreeplaysData = null;
            if (gridData.freeplaysData != null)
            {
                wfdFreeplaysData = gridData.freeplaysData as WFD_FreeplaysData;
            }
            // The "win up to" label shows the paytable's highest prize for the dragon bonus.
            int winUpAmount = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable()
                                .GetHighestPrizeForBonus(SymbolType.WFD_Dragon);
            winUpToText.text = PulltabsUtility.FormatCash(winUpAmount, false);
            bangUpText.gameObject.SetActive(false);
            grid.Configure();
            grid.SetGridEqualToFirstSpin(FreeplaysData);
            // MainRoutine starts only when the transition timeline started here stops.
            PlayIntroTimeLine();
            infoPanel.SetTotalWin(0);
            currentPlaysCount = 0;
            infoPanel.SetTotalPlays(maxPlaysCount);
            infoPanel.SetPlay(currentPlaysCount);
  

            OnPlaysValueChangedEvent?.Invoke(currentPlaysCount, maxPlaysCount);
            isSkipped = false;
            yield return null;
        }

        private void SetSkipButtonDisable(bool value)
        {
            skipButton.Disabled = value;
        }

        /// <summary>
        /// Only forwards to the base and sets the cabinet lights; the play sequence starts from the
        /// transition timeline's stop.
        /// </summary>
        public override void StartBonus(int prize)
        {
            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "Received 'Start Bonus' event, but it will start after popup finishes");
            base.StartBonus(prize);

            cabinetLightController.Play("ElementalDragon_Idle");
        }

        /// <summary>
        /// Any earlier MainRoutine is stopped before a new one starts, so two never run at once.
        /// </summary>
        void StartMainSequenceBonus()
        {
            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "Start Main sequence Bonus");
            PlaySoundTrack();
            if (mainRoutine != null)
            {
                StopCoroutine(mainRoutine);
            }
            mainRoutine = StartCoroutine(MainRoutine());
        }

        /// <summary>
        /// Resets the egg state, enables Skip, runs the plays one by one, then tallies the prizes
        /// of the slots that stayed on the grid.
        /// </summary>
        System.Collections.IEnumerator MainRoutine()
        {
            redEggIndex = -1;
            hasRedEgg = false;
            SetSkipButtonDisable(false);
            if (wfdFreeplaysData == null)
            {
                Skip();
                yield break;
            }

            // Ends on skip, when the plays run out, or early when the grid is filled.
            for (int i = 0; i < wfdFreeplaysData.PlaysCount; i++)
            {
                if (isSkipped)
                {
                    break;
                }
                grid.CurrentPlayIndex = i;
                // With several eggs in one play, redEggIndex keeps the last one found.
                for (int j = 0; j < wfdFreeplaysData.plays[i].symbols.Length; j++)
                {
                    if (wfdFreeplaysData.plays[i].symbols[j] == SymbolType.WFD_Egg)
                    {
                        hasRedEgg = true;
                        redEggIndex = j;
                    }
                }
                grid.IsSpinning = true;
                grid.PlayWithData(wfdFreeplaysData.plays[i]);
                currentPlaysCount++;
                freeSpinIncrementCustomAudioClip.Play();
                infoPanel.SetPlay(currentPlaysCount);

                OnPlaysValueChangedEvent?.Invoke(currentPlaysCount, maxPlaysCount);
                // IsSpinning is set true just before PlayWithData, so this waits until the grid
                // marks the spin as done.
                yield return new WaitWhile(() => grid.IsSpinning);
                hasRedEgg = false;
                // A filled grid ends the plays even if more are left in the data.
                if (grid.CheckIsGridFilled())
                {
                    break;
                }
            }
            // The button is disabled during the tally; a skip from another caller would still stop
            // the loop through isSkipped.
            SetSkipButtonDisable(true);
            yield return new WaitForSeconds(1f);
            int winPrize = 0;
            bangUpText.gameObject.SetActive(true);

            // Only slots whose symbol is in SymbolsToStick count. For example, sticky slots paying
            // 50 and 200 set the total win to 50 and then 250.
            for (int i = 0; i < grid.AllSlots.Length; i++)
            {
                if (isSkipped)
                {
                    break;
                }
                var slot = grid.AllSlots[i];
                int slotPrize = slot.GetCurrentPrize();
                if (grid.SymbolsToStick.Contains(slot.Symbol))
                {
                    // A slot whose jackpot type is not sticky pays its own prize; otherwise the
                    // jackpot's paytable prize replaces it, and if no paytable element is found
                    // the slot's own prize is kept and the text isn't updated.
                    if (!grid.SymbolsToStick.Contains(slot.JackpotType))
                    {
                        bangUpText.text = PulltabsUtility.FormatCash(slotPrize, false);
                    }
                    else
                    {
                        var paytableElement = Singleton<AbstractGameController>.Instance.ServerData.GetCurrentPaytable()
                            .GetPaytableElement(slot.JackpotType, true, 3);
                        if (paytableElement != null)
                        {
                            bangUpText.text = PulltabsUtility.FormatCash(paytableElement.prize, false);
                            slotPrize = paytableElement.prize;
                        }
                    }
                    bangUpText.transform.position = slot.PrizeTextPosition;
                    // Zeroing the slot's text while the copy flies off shows the prize leaving the
                    // slot.
                    slot.SetPrizeText(0);
                    winCollectionSFX.Play();
                    // The prize text moves from the slot to WinTextAnchor, and the total only
                    // grows after the tween has finished.
                    yield return bangUpText.transform.DOMove(WinTextAnchor.position, moveTextDuration).WaitForCompletion();
                    bangUpText.text = string.Empty;
                    winPrize += slotPrize;
                    infoPanel.SetTotalWin(winPrize);
                    // The 0.25 s pause is skipped only after the last slot of the array, even when
                    // that slot isn't sticky.
                    if (i < grid.AllSlots.Length - 1)
                    {
                        yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true, false);
                    }
                }
            }
            bangUpText.gameObject.SetActive(false);
            // Started as its own coroutine, not yielded, so MainRoutine ends while the ending
            // plays.
            StartCoroutine(InvokeBeforeBonusEnd());
        }

        /// <summary>
        /// Hides every main grid object and shows the bonus grid.
        /// </summary>
        public void SetupBonusDuringTransition()
        {
            foreach (var mainGridObj in mainGridObjs)
            {
                mainGridObj.SetActive(false);
            }

            GridObject.SetActive(true);
            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "End IN Transition");
        }

        public void ListenToTapOnPopup()
        {
            // Sends POPUP context events to OnTapPopup(ControlEvent); FinishPopup's handler later
            // exits that context.
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.POPUP, OnTapPopup); 
        }

        /// <summary>
        /// Passing null makes the popup finish at once, with no button check.
        /// </summary>
        public void OnTapPopup()
        {
            OnTapPopup(null);
        }

        /// <param name="controlEvent">
        /// Non-null if called from HAL event handling.
        /// Null if called from the parameterless overload.
        /// </param>
        private void OnTapPopup(ControlEvent controlEvent)
        {
            // The sound plays for every event received, including those that don't close the
            // popup.
            popOutCustomAudioClip.Play();
            if (controlEvent == null)
            {
                FinishPopup();
                return;
            }

            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP:
                    // Only the release of CONTINUE or ENTER closes the popup; presses and other
                    // buttons are ignored.
                    if (controlEvent.action == ButtonAction.CONTINUE || controlEvent.action == ButtonAction.ENTER)
                    {
                        FinishPopup();
                    }
                    break;
                case ControlEventType.STATE_UPDATE:
                    // With hacks enabled and autoplay active, a state update closes the popup
                    // through the autoplay callback.
                    if (GameTerminal.Instance.isHacksEnabled && Singleton<AutoplayTerminal>.Instance != null)
                    {
                        if (Singleton<AutoplayTerminal>.Instance.Active)
                        {
                            ExecuteAutoplayCallback(() =>
                            {
                                FinishPopup();
                            });
                        }
                    }
                    break;
            }
        }

        private void FinishPopup()
        {

            // The handler removes itself so it runs once for each FinishPopup call.
            void OnPopupEndTimelineFinished(PlayableDirector director)
            {
                director.stopped -= OnPopupEndTimelineFinished;

                EvtPopupFinished?.Invoke();
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.POPUP);
            }

            tapToStartPopTimeline.Stop();
            transitionTimeline.stopped += OnPopupEndTimelineFinished;
            // Resume continues the paused transition timeline; the handler above runs when it
            // stops.
            transitionTimeline.Resume();
        }

        /// <summary>
        /// Shows the end popup with the main grid's total prize, restores the main grid, hides the
        /// bonus UI, waits out the exit timeline, then raises the transition-out end and
        /// bonus-ended events.
        /// </summary>
        public System.Collections.IEnumerator InvokeBeforeBonusEnd()
        {
            dragonAnimator.PlayTreasureTransition();
            yield return YieldInstructionUtility.RequestWaitForSeconds(0.25f, true, false);
            InvokeOnTransitionOutStartEvent();
            dragonAnimator.PlayIdle();
            totalPrizeText.text = "<color=#FFFFFF><line-height=150%>" + PulltabsUtility.FormatCash(mainGrid.currentData.totalPrize, false);
            totalPrizeShadowText.text = "<line-height=150%>" + PulltabsUtility.FormatCash(mainGrid.currentData.totalPrize, false);
            endBonusPopup.SetActive(true);
            welcomePopupCustomAudioClip?.Play();

            exitTimeline?.Play();
            foreach (var mainGridObj in mainGridObjs)
            {
                mainGridObj.SetActive(true);
            }
            GridObject.SetActive(false);
            Logo.gameObject.SetActive(true);

            // Zero alpha with interaction and raycasts off hides the bonus UI and stops it from
            // taking input; PlayIntroTimeLine sets these the other way.
            bonusObjects.alpha = 0;
            bonusObjects.interactable = false;
            bonusObjects.blocksRaycasts = false;
            // Waiting for the exit timeline's full duration keeps the end events from firing
            // before the popup animation is done.
            yield return YieldInstructionUtility.RequestWaitForSeconds((float)exitTimeline.duration, true, false);
            endBonusPopup.SetActive(false);
            timelineObjects.SetActive(false);
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            yield return null;
        }

        /// <summary>
        /// An ending that shows the bonus grid's own total prize and raises the transition events
        /// without hiding the bonus objects.
        /// </summary>
        System.Collections.IEnumerator EndBonus()
        {
            // The cabinet lights play the popup sequence and then go back to the base game idle,
            // with 3f as the timing argument.
            cabinetLightController.PlaySequence("ElementalDragon_Popup", "BaseGame_Idle", 3f);

            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "End Bonus");
            InvokeOnTransitionInEndEvent();
            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "Start OUT Transition");
            retrieggerPopupCustomAudioClip.Play();
            totalPrizeText.text = "<color=#FFFFFF><line-height=150%>" + PulltabsUtility.FormatCash(grid.currentData.totalPrize, false);
            totalPrizeShadowText.text = "<line-height=150%>" + PulltabsUtility.FormatCash(grid.currentData.totalPrize, false);
            welcomePopupCustomAudioClip?.Play();
            
            exitTimeline?.Play();
            yield return YieldInstructionUtility.RequestWaitForSeconds((float)exitTimeline.duration, true, false);
            InvokeOnTransitionOutEndEvent();
            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "End OUT Transition");
        }

        /// <summary>
        /// Shows the bonus UI and plays the transition timeline; its stop starts the main sequence.
        /// </summary>
        private void PlayIntroTimeLine()
        {
            void OnPopupBonusFinished(PlayableDirector director)
            {
                director.stopped -= OnPopupBonusFinished;

                StartMainSequenceBonus();
            }

            logger.PLAYER_DEBUG(GameLogCategory.BONUS, "Start IN Transition");
            Logo.gameObject.SetActive(false);
            bonusObjects.alpha = 1;
            bonusObjects.interactable = true;
            bonusObjects.blocksRaycasts = true;
            welcomePopupCustomAudioClip?.Play();
            
            // The handler is added before Play so that the timeline's stop is always caught.
            transitionTimeline.stopped += OnPopupBonusFinished;
            timelineObjects.SetActive(true);
            transitionTimeline.Play();
        }

        /// <summary>
        /// Sets the counter back to zero with its own sound and tells the info panel and listeners.
        /// </summary>
        public void ResetPlaysCounts()
        {
            currentPlaysCount= 0;
            freeSpinDecrementCustomAudioClip.Play();
            infoPanel.SetPlay(currentPlaysCount);
            OnPlaysValueChangedEvent?.Invoke(currentPlaysCount, maxPlaysCount);
        }
    }
}
