/*
 * Runs the extended-plays bonus. Setup reads the free-play data from the grid data and resets the
 * counters and the info panel. The transition in shows the welcome popup and an intro video, and
 * 2s in, the transition-in event turns bonus rendering on. MainRoutine steps through each play: it
 * adds the play's prize to totalWin and its awards to totalPlays, shows the awards popup when
 * plays are awarded, and updates the panel. The transition out mirrors this with the end popup and
 * turns rendering off. The info panel's skip button calls Skip, which closes popups and moves the
 * panel to the final totals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QuavoVia.Easing;
using UnityEngine;
using SlotsGame.SharedResources;
using UnityEngine.Video;
using _Core._Scripts.Utility;
using ScriptsSharedByGames.Utils;

namespace Slot.ELNEVIA
{
    public class FG2Slot_WheelBonus : FG2Slot_BonusBase
    {
        [Header("Soaring Wilds")] [SerializeField]
        private float soaringSpeed = 10f;

        [SerializeField] private float soaringChangingSymbolTime = 0.5f;
        [SerializeField] private float soaringDelayBetweenChanges = 0.2f;
        [SerializeField] private EaseStyle soaringMovementEaseStyle = EaseStyle.BackEaseOut;

        [Header("UI")] [SerializeField] private FG2Slot_ExtendedPlaysInfoPanel infoPanel;
        [SerializeField] private FG2Slot_PopupAwardsExtendedPlays awardsPopup;

        [Header("Transition")] [SerializeField]
        private UIRawImageVideoPlayer transitionVideoPlayer;

        [SerializeField] private VideoClip transtionInClip;
        [SerializeField] private VideoClip transtionOutClip;

        [Header("SFX")] [SerializeField] private CustomAudioClip transitionIntroSfx;
        [SerializeField] private CustomAudioClip transitionOutroSfx;
        [SerializeField] private CustomAudioClip wildExtensionSfx;
        [SerializeField] private CustomAudioClip wildTransitionSfx;
        [SerializeField] private CustomAudioClip winCollectionSfx;
        [SerializeField] private CustomAudioClip spinCountIncrementSfx;
        [SerializeField] private CustomAudioClip totalSpinsCountIncrementSfx;

        [Header("Hack")] [SerializeField] private bool lockPlay;
        /// <summary>
        /// Example with lockPlay on and the default of 2: plays run at indices 0, 1, 2, 3, and then
        /// index 3 repeats for as long as PlaysCount is above 3.
        /// </summary>
        [SerializeField] private int lockPlayIndex = 2;

        private FG2Slot_FreeplaysData freeplaysData;

        private Dictionary<int, List<Vector2Int>> columnWildsSteps = new Dictionary<int, List<Vector2Int>>();
        private int totalWin;
        private int totalPlays;
        private int currentPlayIndex;
        private FG2Slot_WinlineControllerData winlineControllerData;
        private RoutineCancelToken awardsPopupCancelToken;

        public FG2Slot_ExtendedPlaysInfoPanel InfoPanel => infoPanel;

        protected override void Start()
        {
            base.Start();

            // Subscribed here, so the Invoke calls 2s into each transition toggle bonus rendering.
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;

            infoPanel.OnSkipButtonPressed += () => { Skip(); };
        }

        public override void Setup()
        {
            base.Setup();

            currentPlayIndex = 0;

            // An explicit cast, so the grid data must hold this game's free-play type, or
            // InvalidCastException is thrown.
            freeplaysData = (FG2Slot_FreeplaysData)gridData.freeplaysData;

            totalWin = 0;
            // Starts at the initial play count and grows by each play's awards in MainRoutine.
            totalPlays = freeplaysData.initialPlays;

            ((FG2Slot_PopupIntroStandard)welcomePopup).SetWelcomeText(totalPlays);
            ((FG2Slot_PopupValueBase)endPopup).SetValue(prize);

            infoPanel.EnableSkip(false);
            // The assignment inside the argument sets currentPlayIndex to 0 and passes 0 as the
            // starting play.
            infoPanel.SetInitialState(totalPlays, gameController.CurrentWager, gameController.CashAmount, currentPlayIndex = 0);
            infoPanel.SetTotalWin(totalWin);
        }

        protected override IEnumerator MainRoutine()
        {
            // If isSkipped is already set, no play is stepped through and bonusMainCoroutine is
            // not cleared.
            if (!isSkipped)
            {
                yield return WaitForSecondsCustom.Get(1.0f);

                currentPlayIndex = 0;

                // awards and plays share currentPlayIndex, so both need an entry for every index
                // below PlaysCount.
                while (currentPlayIndex < freeplaysData.PlaysCount)
                {
                    winlineControllerData.bonusTriggering = false;

                    Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Lumberjack_Idle");

                    var awards = freeplaysData.awards[currentPlayIndex];

                    totalPlays += awards;

                    infoPanel.SetPlay(currentPlayIndex + 1);
                    spinCountIncrementSfx.Play();

                    // Skip is turned off when the last play starts.
                    if (currentPlayIndex == freeplaysData.PlaysCount - 1) infoPanel.EnableSkip(false);

                    var playData = freeplaysData.plays[currentPlayIndex];

                    var playPrize = playData.totalPrize;
                    // Only winning plays change totalWin. For example, prizes 0, 50 and 20 give
                    // totals of 0, 50 and 70.
                    if (playPrize > 0)
                    {
                        totalWin += playPrize;

                        winlineControllerData.lineMatchPattern = gameController.ServerData.LocalSampleRaw[0].BonusesLogic[0].lineMatchPatterns;

                        playData.winlinesData.Where(wnl => !wnl.IsScatter).OrderByDescending(wnl => wnl.prize).ToArray();

                        winCollectionSfx.Play();

                        infoPanel.SetTotalWin(totalWin);
                    }

                    if (awards > 0)
                    {
                        yield return WaitForSecondsCustom.Get(0.1f);

                        awardsPopup.SetValue(awards);

                        awardsPopupCancelToken = awardsPopup.Show();
                        // Waits for the popup routine, which Skip can stop through the token. The
                        // token is then cleared, so Skip has nothing left to stop.
                        yield return awardsPopupCancelToken.routine;
                        awardsPopupCancelToken = null;

                        Singleton<AbstractGameController>.Instance.TakeGameRecall("Retrigger", 1f);

                        totalSpinsCountIncrementSfx.Play();
                    }

                    // Refreshed after any awards popup, so the larger total appears once the popup
                    // has finished.
                    infoPanel.SetTotalPlays(totalPlays);

                    // Example: a losing play that is not the last waits 1s, while a winning play
                    // or the last play waits 0.5s.
                    var waitAmount = playPrize == 0 && currentPlayIndex < freeplaysData.PlaysCount - 1 ? 1f : 0.5f;

                    yield return WaitForSecondsCustom.Get(waitAmount);

                    // Pins the index so that the increment below replays lockPlayIndex + 1, which
                    // is the hack described at the lockPlay fields.
                    if (lockPlay && currentPlayIndex >= lockPlayIndex) currentPlayIndex = lockPlayIndex;

                    currentPlayIndex++;
                }

                // Clears the stored coroutine reference once all plays are done.
                bonusMainCoroutine = null;
            }
        }

        protected override IEnumerator TransitionInRoutineInternal()
        {
            welcomePopup.Show();

            transitionVideoPlayer.Play(transtionInClip);

            transitionIntroSfx.Play();

            yield return WaitForSecondsCustom.Get(2f);

            // Fires 2s into the intro video, while it is still playing. The handler in this class
            // turns bonus rendering on.
            InvokeOnBonusTransitionInPointReach();

            // After the video ends, the welcome popup becomes closable and skipping is allowed.
            // The routine then waits until that popup closes.
            yield return transitionVideoPlayer.waitWhilePlaying;

            ((FG2Slot_PopupIntroStandard)welcomePopup).EnableCloseButton(true);

            infoPanel.EnableSkip(true);

            yield return welcomePopup.WaitWhileOpen;
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            endPopup.Show();

            transitionVideoPlayer.Play(transtionOutClip);

            transitionOutroSfx.Play();

            yield return WaitForSecondsCustom.Get(2f);

            // Fires 2s into the outro video. The handler in this class turns bonus rendering off.
            InvokeOnBonusTransitionOutPointReach();

            yield return transitionVideoPlayer.waitWhilePlaying;

            yield return endPopup.WaitWhileOpen;
        }

        private void OnBonusTransitionInPointReach(FG2Slot_BonusBase bonus)
        {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(FG2Slot_BonusBase bonus)
        {
            SetBonusRendering(false);
        }

        protected override void Skip()
        {
            base.Skip();

            welcomePopup.Close();

            // The token is only non-null while an awards popup is being awaited in MainRoutine.
            if (awardsPopupCancelToken != null) awardsPopupCancelToken?.Stop();

            // Moves the panel to the final figures: the grid's total prize, and the full play
            // count as both the current play and the total plays.
            infoPanel.SetTotalWin(gridData.totalPrize);
            var playsCount = freeplaysData.PlaysCount;
            infoPanel.SetTotalPlays(playsCount);
            infoPanel.SetPlay(playsCount);

            Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip", 0.5f);
        }
    }
}
