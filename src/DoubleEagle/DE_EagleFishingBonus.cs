/*
 * Runs the fishing pick bonus from setup to payout. Setup reads the pick count and total prize
 * from gridData, splits the prize into one value per pick and resets the spots. MainRoutine loops
 * once per pick and waits on waitPick until a spot is taken by touch (OnSpotPick), by hardware
 * buttons (OnHardwareControlEvent) or at random under autoplay. Each pick goes through PickSpot,
 * which removes the spot from availableFishSpots, shows the value and clears waitingPick.
 * fishValue and fishPreyIndex must be set before a pick lands, because PickSpot and OnFishCaptured
 * read them. Skip fills the remaining picks at random and goes straight to EndRoutine.
 */
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using _Core._Scripts.Utility;
using DG.Tweening;
using NaughtyAttributes;
using SharedGames_5_50;
using ScriptsSharedByGames.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Video;
using Random = UnityEngine.Random;

namespace DoubleEagle
{
    public class DE_EagleFishingBonus : DE_BonusBase
    {
        [Header("UI")]
        [SerializeField] private DE_EagleFishingInfoPanel infoPanel;
        /// <summary>
        /// Filled once per pick with the chosen prey index and that pick's value.
        /// </summary>
        [SerializeField] private DE_PopupValueEagleFishing valuePopup;
        [SerializeField] private TextMeshProUGUI winValue;
        [Header("Transition")]
        [SerializeField] private UIRawImageVideoPlayer transitionVideoPlayer;
        [SerializeField] private VideoClip transtionInClip;
        [SerializeField] private VideoClip transtionOutClip;
        [Header("FishSpots")]
        [SerializeField] private List<DE_FishSpot> fishSpots;
        public List<DE_FishSpot> FishSpots => fishSpots;
        /// <summary>
        /// Copy of fishSpots made in Setup, and each pick removes its spot. The reset, interaction
        /// and anticipation helpers act only on this list, and at transition out any spot missing
        /// from it plays its outro.
        /// </summary>
        private List<DE_FishSpot> availableFishSpots;
        [Header("Fish Preys")]
        [SerializeField] private List<GameObject> fishPreys;
        /// <summary>
        /// GetFishScale reads indices 0 to 2, so at least three entries are needed.
        /// </summary>
        [SerializeField] private float[] fishPreyScales;
        /// <summary>
        /// These hold the current pick's prey index, prey scale and prize value. They are set in
        /// MainRoutine, and Skip sets fishValue, before PickSpot or OnFishCaptured reads them.
        /// </summary>
        private int fishPreyIndex;
        private float fishPreyScale;
        private int fishValue;
        [Header("Bear")]
        [SerializeField] private BearAnimationController bear;
        [Header("Video Deck Controller")]
        [SerializeField] private DE_EagleFishingVideoDeckWindow videoDeckController;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip transitionIntroSfx;
        [SerializeField] private CustomAudioClip transitionOutroSfx;
        [SerializeField] private CustomAudioClip popupIntroSfx;
        [SerializeField] private CustomAudioClip popupOutroSfx;

        [Header("Others")]
        [SerializeField] private PrizeDistributor m_PrizeDistributor;
        /// <summary>
        /// One value per pick, in pick order, so index i is paid on pick i.
        /// </summary>
        List<int> winValues = new List<int>();
        int currentWinCash = 0;
        int totalPicks = 0;
        int currentPick = 0;
        /// <summary>
        /// Built once in Start and reused for every pick, since WaitWhile checks the lambda again
        /// each frame.
        /// </summary>
        WaitWhile waitPick;
        bool waitingPick;
        /// <summary>
        /// -1 means no spot is highlighted by the SELECT button, and a PLAY press then picks at
        /// random.
        /// </summary>
        int currentSpotIndex = -1;
        DE_FishSpot currentSpot = null;
        /// <summary>
        /// Spot currently highlighted by hardware navigation, confirmed by PLAY.
        /// </summary>
        DE_FishSpot selectedSpot = null;
        /// <summary>
        /// True for three or more picks. While it stays true, PlayAnticipation keeps rescheduling
        /// itself.
        /// </summary>
        bool isAnticipation;
        public event Action<DE_FishSpot> OnPickEvent;
        public event Action OnWaitingPickEvent;
        public event Action OnSkipEvent;

        RoutineCancelToken valuePopupDisplayRoutine;

        protected override void Start()
        {
            base.Start();
            waitPick = new WaitWhile(() => waitingPick);
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;
            for (int i = 0; i < fishSpots.Count; i++)
            {
                fishSpots[i].OnSelectEvent += OnSpotPick;
            }
        }

        private void OnDisable()
        {
            OnBonusTransitionInPointReachEvent -= OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent -= OnBonusTransitionOutPointReach;
            for (int i = 0; i < fishSpots.Count; i++)
            {
                fishSpots[i].OnSelectEvent -= OnSpotPick;
            }
        }

        public override void Setup()
        {
            base.Setup();

            infoPanel.SetSkipButtonState(true);
            infoPanel.SetActivePrompt(false);       

            currentSpot = null;
            selectedSpot = null;

            currentSpotIndex = -1;
            currentWinCash = 0;
            // Integer division drops the remainder, so a totalPrize of 1234 gives 12. The
            // unrounded total is passed along too so SplitPrize can make the values sum to it.
            totalPicks = gridData.eagleFishingPicks;
            int roundedTotalPrize = gridData.totalPrize / 100;
            currentPick = 0;

            if (totalPicks >= 3)
            {
                isAnticipation = true;
            }
            else
            {
                isAnticipation = false;
            }

            (welcomePopup as DE_PopupIntroStandard).SetWelcomeText(totalPicks);
            infoPanel.SetInitialState(totalPicks, gameController.CurrentWager, gameController.CashAmount, currentPick);

            SplitPrize(roundedTotalPrize, totalPicks, gridData.totalPrize);

            // The list must be rebuilt before ResetPots and ResetSpotsAnimState, because both walk
            // availableFishSpots.
            availableFishSpots = new List<DE_FishSpot>(fishSpots);
            ResetPots();
            ResetSpotsAnimState();

            // Spots stay locked until MainRoutine unlocks them after the intro.
            SetFishSpotInteract(false);
            bear.StartPlayIdle();
        }

        /// <summary>
        /// Gets per-pick values from the distributor using 30% of the rounded prize as the weight.
        /// For a rounded prize of 12, RoundToInt(3.6) gives 4. If the values sum to S but the
        /// unrounded total is T, then T − S is added to the last value, so the payout always sums
        /// to T.
        /// </summary>
        private void SplitPrize(int roundedTotalPrize, int picks, int nonroundedtotalprize)
        {
            int weight = Mathf.RoundToInt(roundedTotalPrize * 0.3f);
            winValues = m_PrizeDistributor.StartDistribution(roundedTotalPrize, weight, picks, false);

            if(winValues.Sum() != nonroundedtotalprize)
            {
                int diff = nonroundedtotalprize - winValues.Sum();
                winValues[winValues.Count - 1] += diff;
            }
        }

        // ------ Transition Routines ------
        protected override IEnumerator TransitionInRoutineInternal()
        {
            // The welcome popup is opened first, so it sits behind the transition video.
            welcomePopup.Show();

            transitionVideoPlayer.Play(transtionInClip, false);
            transitionIntroSfx.Play();

            // Polls the video each frame, and the bonus is switched to visible only once playback
            // passes frame 66.
            while (transitionVideoPlayer.VideoPlayer.frame <= 66)
            {
                yield return null;
            }

            InvokeOnBonusTransitionInPointReach();
            yield return transitionVideoPlayer.waitWhilePlaying;

            (welcomePopup as DE_PopupIntroStandard).EnableCloseButton(true);
            yield return welcomePopup.WaitWhileOpen;
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            endPopup.Show();

            transitionVideoPlayer.Play(transtionOutClip, false);
            transitionOutroSfx.Play();

            while (transitionVideoPlayer.VideoPlayer.frame <= 66)
            {
                yield return null;
            }

            InvokeOnBonusTransitionOutPointReach();
            yield return transitionVideoPlayer.waitWhilePlaying;

            bear.Reset();

            // Picked spots are the ones no longer in availableFishSpots, and only they play the
            // glow outro.
            foreach (var spot in fishSpots)
            {
                if (!availableFishSpots.Contains(spot))
                {
                    spot.PlayOutro();
                }
            }

            yield return endPopup.WaitWhileOpen;
        }

        private void OnBonusTransitionInPointReach(DE_BonusBase bonus)
        {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(DE_BonusBase bonus)
        {
            SetBonusRendering(false);
        }

        /// <summary>
        /// Plays the bear's anticipation and one random remaining spot's anticipation, then waits
        /// that clip length plus a random extra. It starts itself again while isAnticipation holds.
        /// PickSpot starts it when currentPick is 1, which is the second pick.
        /// </summary>
        private IEnumerator PlayAnticipation()
        {
            bear.PlayAnticipationAnimation();
            float anticipationLength = availableFishSpots[UnityEngine.Random.Range(0, availableFishSpots.Count)].PlayAnticipation();
            yield return new WaitForSeconds(anticipationLength + UnityEngine.Random.Range(4f, 1f));

            if (isAnticipation)
            {
                StartCoroutine(PlayAnticipation());
            }
        }

        // ------ Main Routine ------
        protected override IEnumerator MainRoutine()
        {
            if (isSkipped)
            {
                yield break;
            }

            SetFishSpotInteract(true);

            // One pass per pick. Breaking out on the last pick skips unlocking the spots again.
            for (int i = 0; i < totalPicks; i++)
            {
                infoPanel.SetActivePrompt(true);
                popupIntroSfx.Play();
                // This must be set before the event and before PickRandomSpot. Under autoplay,
                // PickSpot clears it right away, so setting it afterwards would leave waitPick
                // blocking forever.
                waitingPick = true;

                OnWaitingPickEvent?.Invoke();

                fishValue = winValues[i];
                // The value and prey are fixed before the pick, so the spot's text and the
                // captured fish match the paid value.
                fishPreyIndex = UnityEngine.Random.Range(0, fishPreys.Count);
                fishPreyScale = GetFishScale(fishValue);

                // Autoplay picks at once. Otherwise the hardware buttons are routed to
                // OnHardwareControlEvent, while touch picks arrive through OnSpotPick.
                if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                {
                    PickRandomSpot();
                }
                else
                {
                    GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.BONUS_SELECT_PLAY_BUTTONS, OnHardwareControlEvent);
                }

                yield return waitPick;
                infoPanel.SetActivePrompt(false);
                popupOutroSfx.Play();                

                // The button context is left after each pick and entered again on the next pass.
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);

                currentPick++;
                infoPanel.SetPlay(currentPick);

                SetFishSpotInteract(false);

                yield return YieldInstructionUtility.RequestWaitForSeconds(2f);

                // On the last pick, every spot still unpicked has its material value cleared to 0.
                if (currentPick >= totalPicks)
                {
                    foreach (var spot in availableFishSpots)
                    {
                        spot.SelectionValue = 0;
                    }
                }

                // The total is credited only after the 2 s pause that follows the pick.
                currentWinCash += winValues[i];
                infoPanel.SetTotalWin(currentWinCash);

                valuePopup.SetPreyFish(fishPreyIndex);
                valuePopup.SetValue(fishValue);

                ResetSpotsAnimState();

                // After the last pick, the bear celebrates, the rest of the spots dim and the loop
                // ends after 2 s.
                if (currentPick == totalPicks)
                {
                    bear.PlayWinAnimation();
                    foreach (var spot in availableFishSpots)
                    {
                        spot.DimPot();
                    }
                    yield return new WaitForSeconds(2f);
                    break;
                }

                SetFishSpotInteract(true);
            }

            (endPopup as DE_EndPopupEagleFishing).SetValue(currentWinCash);

            isAnticipation = false;
            bonusMainCoroutine = null;
        }

        /// <summary>
        /// Locks the spots, stops anticipation and pauses 0.5 s. It then runs the out transition
        /// between the out start and out end events and reports the bonus as ended.
        /// </summary>
        protected override IEnumerator EndRoutine()
        {
            SetFishSpotInteract(false);
            isAnticipation = false;
            StopCoroutine(PlayAnticipation());
            yield return WaitForSecondsCustom.Get(0.5f);

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();

            yield return TransitionOutRoutineInternal();

            InvokeOnTransitionOutEndEvent();

            InvokeOnBonusEndedEvent(true);
        }

        /// <summary>
        /// Entry point for a tap on a spot and for a PLAY press with a highlighted spot. The
        /// parameter hides the selectedSpot field.
        /// </summary>
        public void OnSpotPick(DE_FishSpot selectedSpot)
        {
            ResetSpotsAnimState();
            PickSpot(selectedSpot);
        }

        /// <summary>
        /// Works only while a pick is awaited. It unhighlights the previous spot and moves forward
        /// with wrap-around, so with 5 spots left index 4 goes back to 0.
        /// </summary>
        void SelectNextSpot()
        {
            if (waitingPick)
            {
                if (currentSpotIndex >= 0)
                {
                    selectedSpot.SelectSpot(false);
                }
                currentSpotIndex++;
                if (currentSpotIndex >= availableFishSpots.Count)
                {
                    currentSpotIndex = 0;
                }
                selectedSpot = availableFishSpots[currentSpotIndex];
                selectedSpot.SelectSpot(true);
            }
        }

        private void PickRandomSpot()
        {
            ResetSpotsAnimState();
            int index = UnityEngine.Random.Range(0, availableFishSpots.Count);
            currentSpot = availableFishSpots[index];
            PickSpot(currentSpot);
        }

        /// <summary>
        /// Locks every spot first. The Contains check means a spot that was already picked only
        /// gets disabled, with no value, event or wait release. A real pick resets
        /// currentSpotIndex, so navigation starts fresh on the next pick.
        /// </summary>
        void PickSpot(DE_FishSpot selectedSpot)
        {
            SetFishSpotInteract(false);
            selectedSpot.Interactable = false;
            currentSpot = selectedSpot;
            if (availableFishSpots.Contains(currentSpot))
            {
                availableFishSpots.Remove(currentSpot);
                OnPickEvent?.Invoke(currentSpot);

                waitingPick = false;
                currentSpotIndex = -1;
                currentSpot.WinMessage = PulltabsUtility.FormatCash(fishValue);
                currentSpot.ShowText = true;
                currentSpot.Splash();

                if (isAnticipation && currentPick == 1)
                {
                    StartCoroutine(PlayAnticipation());
                }
            }
        }

        /// <summary>
        /// Sets every available spot back to a material value of 1, with no text and the button
        /// released.
        /// </summary>
        void ResetPots()
        {
            foreach (var spot in availableFishSpots)
            {
                spot.SelectionValue = 1;
                spot.WinMessage = null;
                spot.ShowText = false;

                spot.SpriteButton.ForcePressedRelease();
            }
        }

        /// <summary>
        /// Unlocking is refused while the welcome popup is open, but locking always happens. The
        /// video deck picks follow the same state.
        /// </summary>
        void SetFishSpotInteract(bool state)
        {
            if (welcomePopup.isOpen && state) return;

            for (int i = 0; i < availableFishSpots.Count; i++)
            {
                availableFishSpots[i].Interactable = state;
            }
            videoDeckController.EnablePicks(state);
        }

        private void ResetSpotsAnimState()
        {
            for (int i = 0; i < availableFishSpots.Count; i++)
            {
                availableFishSpots[i].ResetAnimState();
            }
        }

        /// <summary>
        /// Chooses a prey scale from the value in wager multiples, with inclusive bounds. With a
        /// wager of 100, a value of 2000 gives [0], 4000 gives [1] and 4001 gives [2].
        /// </summary>
        private float GetFishScale(float fishPrize)
        {
            int wager = gameController.GetCurrWagerAmount();

            if (fishPrize <= wager * 20)
            {
                return fishPreyScales[0];
            }
            else if (fishPrize <= wager * 40)
            {
                return fishPreyScales[1];
            }
            return fishPreyScales[2];
        }

        /// <summary>
        /// Uses the spot and prey of the latest pick. All preys are hidden before the chosen one is
        /// scaled and shown.
        /// </summary>
        public void OnFishCaptured()
        {
            currentSpot.Splash();
            DisableFishPreys();
            fishPreys[fishPreyIndex].transform.localScale = Vector3.one * fishPreyScale;
            fishPreys[fishPreyIndex].SetActive(true);
        }

        public void DisableFishPreys()
        {
            for (int i = 0; i < fishPreys.Count; i++)
            {
                fishPreys[i].SetActive(false);
            }
        }

        /// <summary>
        /// Each remaining pick gets its value and a random spot, and each PickRandomSpot call
        /// removes one spot from availableFishSpots. The spots left over are dimmed, the popups are
        /// closed, the end popup gets prize and EndRoutine starts.
        /// </summary>
        protected override void Skip()
        {
            for (int i = currentPick; i < totalPicks; i++)
            {
                fishValue = winValues[i];
                PickRandomSpot();
            }

            foreach (var spot in availableFishSpots)
            {
                spot.DimPot();
            }

            SetFishSpotInteract(false);
            infoPanel.SetSkipButtonState(false);
            infoPanel.SetActivePrompt(false);
            base.Skip();
            OnSkipEvent?.Invoke();

            valuePopupDisplayRoutine?.Stop();
            valuePopupDisplayRoutine = null;

            welcomePopup.CloseImmediate();
            valuePopup.CloseImmediate();
            infoPanel.SetPlay(totalPicks);
            (endPopup as DE_PopupValueBase).SetValue(prize);
            StartCoroutine(EndRoutine());
        }

        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_DOWN:
                    // SELECT moves the highlight and PLAY confirms it. A press with nothing
                    // highlighted picks a random spot.
                    if (controlEvent.action == ButtonAction.SELECT)
                    {
                        SelectNextSpot();
                    }
                    if (controlEvent.action == ButtonAction.PLAY)
                    {
                        if (currentSpotIndex == -1)
                        {
                            if (!welcomePopup.isClosing) welcomePopup.Close();
                            PickRandomSpot();
                        }
                        else
                        {
                            if (!welcomePopup.isClosing) welcomePopup.Close();
                            OnSpotPick(selectedSpot);
                        }
                    }
                    break;
                // Under autoplay, a state update closes the welcome popup unless it is already
                // closing.
                case ControlEventType.STATE_UPDATE:
                    if (Singleton<AutoplayTerminal>.Instance != null && Singleton<AutoplayTerminal>.Instance.Active)
                    {
                        if (!welcomePopup.isClosing) welcomePopup.Close();
                    }
                    break;
            }
        }
    }
}
