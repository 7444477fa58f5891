/*
 * Runs a free-plays bonus round on a slot grid. Setup plays a short dragon-and-chest intro, reads
 * the round data and shows a welcome popup. A tap, a hardware button or autoplay closes the popup
 * and starts the main coroutine, which plays each recorded play on the grid in turn and totals the
 * prizes. Skip stops that coroutine and jumps the grid, panel and counters to the final play. Both
 * the normal path and the skip path end in EndRoutine, which restores the base-game objects and
 * raises the bonus-ended events. The controller shares playIndex, totalPlays and the grid sizes
 * with the grid and the info panel through public members and events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts;
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using com.telbeno.common.log;

namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonController : BonusBase
    {
        private static readonly ILog log = LoggerFactory.getLogger(typeof(WFD_FireDragonController));
        protected static readonly ILog logger = LoggerFactory.getLogger(typeof(WFD_FireDragonController));
        /// <summary>
        /// Resolved on every access from the shared game controller, so it gives the controller
        /// that is current at the time of the call.
        /// </summary>
        protected WFD_GameController gameController => AbstractGameController.InstanceAs<WFD_GameController>();

        [field: SerializeField] public WFD_FireDragonGrid grid { get; private set; }
        [field: SerializeField] public InfoPanelBase infoPanel { get; private set; }
        
        [Header("Objects to Disable")]
        [SerializeField] private List<GameObject> objectsToDisable = new List<GameObject>();
        [Header("Dragon Animator")]
        [SerializeField] private WFD_CharacterAnimation dragonAnimator;
        [SerializeField] private RawImage dragonVideoRenderer;
        [SerializeField] private ParticleSystem coinShower;
        [SerializeField] private CanvasGroup bonusObjects;
        [SerializeField] private CanvasGroup gridObjects;
        [SerializeField] private GameObject timelineObjects;
        [SerializeField] private WFD_CollectorVisualController chestVisualController;
         
        [Header("Timelines")]
        [SerializeField] private PlayableDirector transitionTimeline;
        [SerializeField] private PlayableDirector endBonusTimeline;
        [SerializeField] private PlayableDirector awardsDirector;
        [SerializeField] private PlayableDirector topprizeOriginalPosition;
        [SerializeField] private PlayableDirector PopupEndTimeline;
        [SerializeField] private float transitionDelay;
        
        [Header("PopUp Texts")]
        [SerializeField] private TMP_Text awardsTextComponent;
        [SerializeField] private TMP_Text awardsShadowTextComponent;
        [SerializeField] private TMP_Text welcomePopUpText;
        [SerializeField] private TMP_Text welcomePopUpShadowText;
        [SerializeField] private TMP_Text prizeWonPopUpText;
        [SerializeField] private TMP_Text prizeWonPopUpShadowText;
        private string initialAwardsText = "{0} Jogadas and {1} Linha";
        private string noAditionalRowsinitialAwardsText = "{0} Jogadas";
        private string awardsText = "Você ganhou<line-height=150%> <color=#dbdbdb><br>{0} Jogadas + {1} Linha";
        
        [Header("SFX")] 
        [SerializeField] private CustomAudioClip bonusMusicBg;
        [SerializeField] private CustomAudioClip welcomePopupCustomAudioClip;
        [SerializeField] private CustomAudioClip retriggerPopupCustomAudioClip;
        [SerializeField] private CustomAudioClip skipCustomAudioClip;
        [SerializeField] private CustomAudioClip fs_incrementCustomAudioClip;
        [SerializeField] private CustomAudioClip popUpOutroCustomAudioClip;
        [SerializeField] private CustomAudioClip featureIntroCustomAudioClip;

        private int totalPlays;
        private int playIndex;
        private int currentTotalPrize;
        /// <summary>
        /// Row count of the play now on screen. It starts at the base grid's three rows and is
        /// replaced by SetupRoutine and SetGridSizes.
        /// </summary>
        private int currentGridSize = MAINGRIDOWS;
        /// <summary>
        /// Row count of the previous play. UpdateTotalPlaysAwards subtracts it from currentGridSize
        /// to get the number of rows just added.
        /// </summary>
        private int lastPlayGridSize = MAINGRIDOWS;
        private const int MAINGRIDOWS = 3;

        [Header("Wait Times")]
        [SerializeField] private float finishBonusDelaySeconds = 2f;
        [SerializeField] private float finishRevealDelaySeconds = 3f;
        [SerializeField] private float bonusEndWaitTime = 3.5f;
        
        /// <summary>
        /// Row count for each play, equal to the play's symbol count divided by the grid's column
        /// count. It is filled by SetupGridSizePerPlay.
        /// </summary>
        private int[] gridSizePerPlay;
        private WFD_GridData gridData;
        /// <summary>
        /// Built once in Start and reused for every play. It keeps waiting while the grid is in any
        /// state other than WaitingWinLineLoopFinish or None, so it ends when the symbols have been
        /// revealed.
        /// </summary>
        private WaitWhile gridRevealWait;
        /// <summary>
        /// Keeps waiting until the grid returns to None, meaning any win-line loop for the play has
        /// finished.
        /// </summary>
        private WaitWhile gridWinlineLoopWait;
   
        public event Action OnRevealFinishEvent;
        public event Action OnPlayAwardEvent;
        public event Action OnSkipEvent;
        public event Action OnRevealOutEvent;
        public event Action OnRevealInEvent;
        /// <summary>
        /// Set to true when skip is pressed and cleared at the start of each bonus. Other
        /// components can read it to cut their own animations short.
        /// </summary>
        public bool SkipPressed { get; private set; }

        [SerializeField] private ImageButton skipVideoDeck;
        
        private const string DefaultLayer = "Default";
        private const string ForegroundLayer = "Foreground";
        private Coroutine mainCoroutine;

        /// <summary>
        /// Reads the play at playIndex, so its value changes whenever OnRevealFinish advances the
        /// index or the skip path sets it to the last play.
        /// </summary>
        public WildFreeplaysData.Play currentPlay => gridData.WFDfreeplaysData.plays[playIndex];
        [field: SerializeField] public ImageButton skipButton { get; private set; }

        public event Action<int, int> OnPlaysValueChangedEvent;
        public event Action<UnityAction> OnSetSkipButton;
        public event Action<ImageButton> OnTemporaryEnableSkipButton;
        public event Action<ImageButton> OnTemporaryDisableSkipButton;
        public event Action EvtPopupFinished;

        private CabinetLightController cabinetLightController;

        /// <summary>
        /// Skip stays disabled until MainRoutine starts. The wait conditions are built here because
        /// they capture the grid, which must already be assigned in the inspector.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            SetSkipDisabledStatus(true);
            OnTemporaryDisableSkipButton?.Invoke(skipButton);
            gridRevealWait = new WaitWhile(() => grid.CurrentState != GridState.WaitingWinLineLoopFinish && grid.CurrentState != GridState.None);
            gridWinlineLoopWait = new WaitWhile(() => grid.CurrentState != GridState.None);
            grid.OnRevealSymbolsOutStartedEvent += Grid_OnRevealSymbolsOutStartedEvent;
            grid.OnRevealSymbolsInStartedEvent += Grid_OnRevealSymbolsInStartedEvent;
            
            cabinetLightController = AbstractGameLayout.InstanceAs<GameLayout>().cabinetLightController;
        }

        public override void Setup()
        {
            StartCoroutine(SetupRoutine());
        }

        /// <summary>
        /// Plays the chest fill and coin shower, waiting about 4.5 seconds in total, before it
        /// reads the round data. When freeplaysData is null, the routine goes straight to
        /// EndRoutine and skips the rest of the setup.
        /// </summary>
        private IEnumerator SetupRoutine()
        {
            dragonAnimator.PlayDragonChestBlue();
            chestVisualController.FillChest();
            
            yield return YieldInstructionUtility.RequestWaitForSeconds(1f, true, false);
            coinShower.Play();
            yield return YieldInstructionUtility.RequestWaitForSeconds(3.5f, true, false);
            dragonAnimator.PlayWildTransition();
            chestVisualController.ResetChest();
            SkipPressed = false;
            SetSkipDisabledStatus(true);
            OnTemporaryDisableSkipButton?.Invoke(skipButton);
            gridData = gameController.currentData as WFD_GridData;
            if (gridData.freeplaysData == null)
            {
                yield return EndRoutine();
                yield break;
            }
            PlayIntroTimeLine();
            // The counters are reset here so that a second bonus on the same component starts from
            // play 0 with no prize carried over.
            mainCoroutine = null;
            playIndex = 0;
            currentTotalPrize = 0;

            totalPlays = 0;
            totalPlays += gridData.WFDfreeplaysData.initialPlaysCount;
            OnPlaysValueChangedEvent?.Invoke(0, totalPlays);
            (infoPanel as WFD_InfoPanel)?.SetInitialState(gridData.WFDfreeplaysData.initialPlaysCount,
                gameController.CurrentWager, gameController.CashAmount, 0);
            // Row count is derived from the flat symbol array: for example, 15 symbols on a grid
            // with 5 columns gives 3 rows.
            currentGridSize = gridData.WFDfreeplaysData.plays[0].symbols.Length / grid.Columns;
            lastPlayGridSize = currentGridSize;
            SetupGridSizePerPlay();
            
            SoundManager.Instance.PlayTrack(bonusMusicBg, 0f);

            yield return null;
        }
        
        

        /// <summary>
        /// Hides the base-game objects while the bonus runs. EndRoutine turns the same list back
        /// on.
        /// </summary>
        private void DisableObjects()
        {
            for (var i = 0; i < objectsToDisable.Count; i++)
            {
                objectsToDisable[i].SetActive(false);
            }
        }

        public override void StartBonus(int prize)
        {
            logger.PLAYER_DEBUG(GameLogCategory.WFD, "Start Bonus");
            base.StartBonus(prize);
            grid.HideSymbols();
            grid.ResetIconAnchors();
            cabinetLightController.Play("FireDragon_Idle");
        }

        /// <summary>
        /// Routes hardware button input to OnTapPopup while the welcome popup is shown. The routing
        /// is removed once the popup's end timeline stops.
        /// </summary>
        public void ListenToTapOnPopup()
        {
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.FIRE_DRAGON_INTERACT, OnTapPopup);
        }

        /// <summary>
        /// Makes both canvas groups visible and clickable and hands the round data and this
        /// controller to the grid. It also hooks the skip button; EndRoutine removes all of that
        /// button's listeners, so the hook is not stacked across bonuses.
        /// </summary>
        public void ListenToActivateBonus()
        {
            grid.ConfigurateInitialSize();
            dragonVideoRenderer.color = Color.clear;
            bonusObjects.alpha = 1f;
            bonusObjects.interactable = true;
            bonusObjects.blocksRaycasts = true;
            gridObjects.alpha = 1f;
            gridObjects.interactable = true;
            gridObjects.blocksRaycasts = true;
            topprizeOriginalPosition.Play();
            grid.Configurate(gridData.WFDfreeplaysData, this);
            grid.ClearAllSuperSymbols();
            (infoPanel as WFD_InfoPanel)?.SetInitialState(gridData.WFDfreeplaysData.initialPlaysCount,
                gameController.CurrentWager, gameController.CashAmount, 0);
            skipButton.onClick.AddListener(OnSkipButtonPressed);
            // The video deck's skip button is put in slave mode to the main skip button.
            skipVideoDeck.SetSlaveMode(skipButton);
            grid.ClearSuperSymbolsDuringPlay();
            DisableObjects();
        }

        public void ListenToChangeSkipButtonImage()
        {
            SetSkipDisabledStatus(true);
            OnTemporaryDisableSkipButton?.Invoke(skipButton);
        }

        /// <summary>
        /// Entry point with no argument, used by on-screen taps. It passes null, which the private
        /// overload treats as an immediate close.
        /// </summary>
        public void OnTapPopup()
        {
            OnTapPopup(null);
        }

        private void OnTapPopup(ControlEvent controlEvent)
        {
            // Ignores input while the outro is already running, so repeated taps cannot subscribe
            // the stop handler twice or start MainRoutine twice.
            if (PopupEndTimeline.state == PlayState.Playing)
            {
                log.WARNING(LogCategory.WFD, "Popup end timeline is already playing");
                return;
            }
            if (controlEvent == null)
            {
                FinishPopup();
                return;
            }
            log.DEBUG(LogCategory.WFD, $"OnTapPopup {controlEvent.type}");
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_UP: 
                { 
                    // Only the release of STOP or PLAY closes the popup. Other buttons and
                    // button-down events are ignored.
                    if (controlEvent.action == ButtonAction.STOP || controlEvent.action == ButtonAction.PLAY)
                    {
                        FinishPopup(); 
                    } 
                } break; 
                 
                case ControlEventType.STATE_UPDATE: 
                { 
                    if (AutoplayTerminal.Instance != null) 
                    { 
                        // Autoplay can close the popup only when hacks are enabled and the
                        // autoplay terminal is active.
                        var shouldAutoPlay = 
                            GameTerminal.Instance.isHacksEnabled && AutoplayTerminal.Instance.Active; //Debug
                        log.DEBUG(LogCategory.WFD,
                            $"isHacksEnabled:{GameTerminal.Instance.isHacksEnabled} autoplay:{AutoplayTerminal.Instance.Active}");
                        if (shouldAutoPlay) 
                        { 
                            ExecuteAutoplayCallback(FinishPopup); 
                        } 
                    } 
                } break; 
            }
        }
        
        /// <summary>
        /// Plays the popup outro and waits for it to stop. The local handler unsubscribes itself,
        /// so it runs once per close. The handler then releases the button routing and starts
        /// MainRoutine after a one-second delay.
        /// </summary>
        private void FinishPopup()
        {
            PopupEndTimeline.stopped += OnPopupEndTimelineFinished;
            PopupEndTimeline.Play();
            popUpOutroCustomAudioClip.Play();

            void OnPopupEndTimelineFinished(PlayableDirector director)
            {
                director.stopped -= OnPopupEndTimelineFinished;
                EvtPopupFinished?.Invoke();
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.FIRE_DRAGON_INTERACT);
                OnPlaysValueChangedEvent?.Invoke(0, totalPlays);
                grid.SetupInitialSizeDragonFlying();
                timelineObjects.SetActive(false);
                InvokeAlternatives.Invoke(this, 1f, () => { mainCoroutine = StartCoroutine(MainRoutine()); });
            }
        }

        /// <summary>
        /// Lets the grid report its row count before and after it grows. UpdateTotalPlaysAwards
        /// uses the difference for the awards text.
        /// </summary>
        public void SetGridSizes(int newGridSize, int lastGridSize)
        {
            currentGridSize = newGridSize;
            lastPlayGridSize = lastGridSize;
        }

        private void SetupGridSizePerPlay()
        {
            gridSizePerPlay = new int[gridData.WFDfreeplaysData.plays.Length];
            for (var i = 0; i < gridData.WFDfreeplaysData.plays.Length; i++)
            {
                gridSizePerPlay[i] = gridData.WFDfreeplaysData.plays[i].symbols.Length / grid.Columns;
            }
        }

        private void PlayIntroTimeLine()
        {
            logger.PLAYER_DEBUG(GameLogCategory.WFD, "Start IN Transition");
            welcomePopupCustomAudioClip?.Play();

            var initalPlaysText = gridData.WFDfreeplaysData.initialPlaysCount;
            // Extra rows are the first play's row count minus the three base rows. For example, 25
            // symbols over 5 columns gives 5 rows and 2 extra rows. A result of 0 or less selects
            // the shorter text that leaves out the row count.
            var additionalRowsText = gridData.WFDfreeplaysData.plays[0].symbols.Length / grid.Columns - MAINGRIDOWS;
            var pickText = string.Format(initialAwardsText, initalPlaysText, additionalRowsText);
            if (additionalRowsText <= 0)
            {
                pickText = string.Format(noAditionalRowsinitialAwardsText, initalPlaysText);
            }
            welcomePopUpText.text = pickText;
            welcomePopUpShadowText.text = pickText;
            
            // The transition timeline starts after transitionDelay seconds. The second delayed
            // call only writes a log entry after one second.
            InvokeAlternatives.Invoke(this, transitionDelay, () =>
            {
                timelineObjects.SetActive(true);
                transitionTimeline.Play();
            });
            InvokeAlternatives.Invoke(this, 1f, () =>
            {
                logger.PLAYER_DEBUG(GameLogCategory.WFD, "End IN Transition");
            });
        }

        /// <summary>
        /// Plays the rounds in order. The loop counter i and playIndex advance together, because
        /// OnRevealFinish adds one to playIndex at the end of each pass and currentPlay reads
        /// playIndex.
        /// </summary>
        private IEnumerator MainRoutine()
        {
            SetSkipDisabledStatus(false);
            OnTemporaryEnableSkipButton?.Invoke(skipButton);
            for (var i = 0; i < gridData.WFDfreeplaysData.plays.Length; i++)
            {
                grid.HideSymbols();
                grid.ResetIconAnchors();
                grid.ResetCanAdvanceAfterSuperSymbolStatus();
                infoPanel.SetPlay(i + 1);
                OnPlaysValueChangedEvent?.Invoke(i + 1, totalPlays);
                grid.CurrentPlayIndex = i;
                // The grid reads the play to show from CurrentPlayIndex, which is set on the line
                // above.
                grid.PlayWithData(gridData);

                yield return gridRevealWait;

                // The prize is counted as soon as the symbols are revealed, before any win-line
                // loop finishes, so the panel rolls up while the lines are shown.
                if (currentPlay.prize > 0)
                {
                    UpdateTotalPrize();
                }

                yield return gridWinlineLoopWait;

                OnRevealFinish();
                yield return YieldInstructionUtility.RequestWaitForSeconds(finishRevealDelaySeconds, true, false);
            }
            // After the last play, the routine waits bonusEndWaitTime before the end sequence, the
            // same wait the skip path uses.
            yield return WaitForSecondsCustom.Get(bonusEndWaitTime, true, false);
            yield return EndRoutine();
        }

        /// <summary>
        /// Handles extra plays won during a play. Skip is disabled while the awards timeline runs.
        /// The popup shows the number of plays won and the new row count, for example
        /// currentGridSize 5 and lastPlayGridSize 4 gives 1 row. totalPlays is raised before the
        /// panel and listeners are updated.
        /// </summary>
        public IEnumerator UpdateTotalPlaysAwards()
        {
            if (currentPlay.playsAward > 0)
            {
                retriggerPopupCustomAudioClip?.Play();
                OnTemporaryDisableSkipButton?.Invoke(skipButton);
                SetSkipDisabledStatus(true);
                OnTemporaryDisableSkipButton?.Invoke(skipButton);
                
                var newRowsAwarded = currentGridSize - lastPlayGridSize;

                var pickText = string.Format(awardsText, currentPlay.playsAward.ToString(), newRowsAwarded);
                awardsTextComponent.text = pickText;
                awardsShadowTextComponent.text = pickText;
                totalPlays += currentPlay.playsAward;
                fs_incrementCustomAudioClip.Play();
                (Singleton<AbstractGameController>.Instance).TakeGameRecall("RETRIGGER", .5f);
                featureIntroCustomAudioClip.Play();
                // Waits for the awards director to finish before the panel shows the new total and
                // skip is enabled again.
                yield return awardsDirector.PlayDelayed(0f);
                infoPanel.SetTotalPlays(totalPlays);
                OnPlaysValueChangedEvent?.Invoke(playIndex + 1, totalPlays);
                SetSkipDisabledStatus(false);
                OnTemporaryEnableSkipButton?.Invoke(skipButton);   
            }
            yield return null;
        }

        /// <summary>
        /// Sets the flag first so listeners see it, then runs the skip sequence as its own
        /// coroutine, separate from the main coroutine that it stops.
        /// </summary>
        public void OnSkipButtonPressed()
        {
            SkipPressed = true;
            StartCoroutine(OnSkipRoutine());
        }

        private IEnumerator OnSkipRoutine()
        {
            skipCustomAudioClip.Play();
            SetSkipDisabledStatus(true);
            OnTemporaryDisableSkipButton?.Invoke(skipButton);
            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 0f);

            // Stops the main play loop and every grid coroutine, then cancels win lines, reveal
            // and prize, so no pending step can change the grid after the jump.
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }

            grid.StopAllCoroutines();
            grid.CancelWinlines();
            grid.CancelReveal();
            grid.CancelPrize();
            mainCoroutine = null;
            
            // An awards timeline that is cut short still raises OnPlayAwardEvent, so listeners
            // waiting for the award are not left hanging.
            if (awardsDirector.state == PlayState.Playing)
            {
                awardsDirector.Stop();
                OnPlayAwardEvent?.Invoke();
            }
            
            // Jumps to the final state. totalPlays becomes the number of recorded plays, and
            // playIndex points at the last play, so currentPlay gives the final symbols. For
            // example, 8 plays gives playIndex 7 and the panel shows play 8 of 8.
            var playCount = gridData.WFDfreeplaysData.plays.Length;
            totalPlays = playCount;
            playIndex = playCount - 1;
            grid.CurrentPlayIndex = playIndex;
            grid.SetGridSizeOnSkip();
            grid.ClearAllSuperSymbols();
            infoPanel.SetPlay(playCount);
            infoPanel.SetTotalPlays(totalPlays);
            OnPlaysValueChangedEvent?.Invoke(playCount, totalPlays);
            (infoPanel as WFD_InfoPanel).SetTotalWinOnSKip(gridData.totalPrize);
            grid.SetSymbols(currentPlay.symbols);
            grid.ShowSymbolsOnSkip();
            OnSkipEvent?.Invoke();

            yield return WaitForSecondsCustom.Get(bonusEndWaitTime, true, false);
            yield return EndRoutine();
        }

        /// <summary>
        /// Shared end sequence for the normal path, the skip path and missing data. After the
        /// treasure transition it waits half a second, starts the end timeline, restores the hidden
        /// objects, writes the total prize to the popup and hides both canvas groups. After
        /// finishBonusDelaySeconds it resets the grid and raises the transition and bonus-ended
        /// events.
        /// </summary>
        private IEnumerator EndRoutine()
        {
            logger.PLAYER_DEBUG(GameLogCategory.WFD, "End Bonus");
            
            cabinetLightController.PlaySequence("FireDragon_Popup", "BaseGame_Idle", 3f);
            ClearWinLines();
            dragonAnimator.PlayTreasureTransition();
            yield return YieldInstructionUtility.RequestWaitForSeconds(.5f, true, false);
            grid.ResetBGVideo();
            InvokeOnTransitionOutStartEvent();
            endBonusTimeline.Play();

            for (int i = 0; i < objectsToDisable.Count; i++)
            {
                objectsToDisable[i].SetActive(true);
            }
            
            var totalPrizeFormatted = PulltabsUtility.FormatCash(gridData.totalPrize, false);
            prizeWonPopUpText.text = totalPrizeFormatted;
            prizeWonPopUpShadowText.text = totalPrizeFormatted;
            retriggerPopupCustomAudioClip?.Play();
            dragonVideoRenderer.color = Color.white;

            bonusObjects.alpha = 0f;
            grid.HideGridSkeleton();
            gridObjects.alpha = 0f;
            gridObjects.interactable = false;
            gridObjects.blocksRaycasts = false;
            bonusObjects.interactable = false;
            bonusObjects.blocksRaycasts = false;

            yield return YieldInstructionUtility.RequestWaitForSeconds(finishBonusDelaySeconds, true, false);
            grid.ResetBorders();
            // Removes the skip hook that ListenToActivateBonus added, so the next bonus adds a
            // single listener.
            skipButton.onClick.RemoveAllListeners();
            grid.ResetSymbols();
            grid.ClearAllSuperSymbols();
            grid.CancelPrize();
            InvokeOnTransitionInEndEvent();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            logger.PLAYER_DEBUG(GameLogCategory.WFD, "End OUT Transition");
        }

        private void ClearWinLines()
        {
            for (var i = 0; i < grid.Slots.Count; i++)
            {
                grid.Slots[i].ResetAnimation();
            }
        }

        /// <summary>
        /// Raises the event before advancing, so listeners still see the play that just finished
        /// through currentPlay.
        /// </summary>
        private void OnRevealFinish()
        {
            OnRevealFinishEvent?.Invoke();
            playIndex++;
            ShowPicks();
        }

        /// <summary>
        /// Reports the play counter for the next play, capped at the total. For example, with
        /// playIndex 4 and totalPlays 10 it reports 5 of 10; with playIndex 10 and totalPlays 10
        /// the value 11 is above the total, so it reports 10 of 10.
        /// </summary>
        public void ShowPicks()
        {
            var playText = playIndex + 1;
            if (playText > totalPlays)
            {
                playText = playIndex;
            }

            var picksTotalText = string.Format(totalPicksTeleprompterMessage,
                playText,
                totalPlays);

            OnPlaysValueChangedEvent?.Invoke(playText, totalPlays);
        }

        /// <summary>
        /// Sets only the button's own disabled flag. Callers raise the enable or disable events
        /// themselves.
        /// </summary>
        protected void SetSkipDisabledStatus(bool disabledStatus)
        {
            skipButton.Disabled = disabledStatus;
        }

        private void Grid_OnRevealSymbolsOutStartedEvent()
        {
            OnRevealOutEvent?.Invoke();    
        }

        private void Grid_OnRevealSymbolsInStartedEvent()
        {
            OnRevealInEvent?.Invoke();
        }
        
        /// <summary>
        /// Rolls the panel up from the running total to the new total, then stores the new total.
        /// For example, a running total of 50 and a play prize of 30 rolls the panel from 50 to 80
        /// and leaves 80 stored. Plays with no prize are ignored.
        /// </summary>
        private void UpdateTotalPrize()
        {
            if (currentPlay.prize <= 0) return;
            (infoPanel as WFD_InfoPanel)?.SetTotalWinRollup(currentTotalPrize, currentTotalPrize + currentPlay.prize);
            currentTotalPrize += currentPlay.prize;
        }
    }
}
