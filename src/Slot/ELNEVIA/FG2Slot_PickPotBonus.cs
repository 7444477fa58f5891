/*
 * Runs the pot-picking bonus. A transition video leads in, a welcome popup names the pick count,
 * and the player then picks pots one at a time, each showing the next value of a prize split drawn
 * in advance; a second video leads out behind the end popup. Setup must run first. It copies
 * fishSpots into availableFishSpots, resets the pots and splits gridData.totalPrize into one value
 * per pick. MainRoutine raises waitingPick and waits, and every pick path (touch, hardware
 * buttons, autoplay, Skip) clears it. A picked pot leaves availableFishSpots, so enabling,
 * highlighting and random picks reach only unpicked pots.
 */
namespace Slot.ELNEVIA
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using com.telbeno.cabinet.context;
    using UnityEngine;
    using UnityEngine.Video;
    using _Core._Scripts.Utility;
    using UnityEngine.Playables;
    using DG.Tweening;
    using com.telbeno.common.model;

    public class FG2Slot_PickPotBonus : FG2Slot_BonusBase
    {
        [Header("Fishing spots")]
        [SerializeField] private List<FG2Slot_PickPot> fishSpots;
        [Header("Transition")]
        [SerializeField] private FG2Slot_EagleFishingInfoPanel infoPanel;
        [SerializeField] private FG2Slot_PopupValueEagleFishing valuePopup;
        [SerializeField] private UIRawImageVideoPlayer transitionVideoPlayer;
        [SerializeField] private VideoClip transtionInClip;
        [SerializeField] private VideoClip transtionOutClip;
        [Header("VideoPlayers")]
        [SerializeField] private VideoPlayer m_BonusGameVideoPlayer;
        [SerializeField] private VideoPlayer m_BaseGameVideoPlayer;

        [Header("Video Deck Controller")]
        [SerializeField] private FG2Slot_EagleFishingVideoDeckWindow videoDeckController;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip transitionIntroSfx;
        [SerializeField] private CustomAudioClip transitionOutroSfx;

        [Header("Leprechaun")]
        [Header("SFX")]
        [SerializeField] private CustomAudioClip popupIntroSfx;
        [SerializeField] private CustomAudioClip popupOutroSfx;

        public List<FG2Slot_PickPot> FishSpots
        {
            get => fishSpots;
        }

        public event Action OnWaitingPickEvent;
        public event Action<FG2Slot_PickPot> OnPickEvent;
        public event Action OnSkipEvent;

        private int fishPreyIndex;
        private float fishPreyScale;
        private int fishValue;
        private int currentWinCash;
        private List<int> winValues = new List<int>();
        private int totalPicks;
        private int currentPick;
        private WaitWhile waitPick;
        private bool waitingPick;
        /// <summary>
        /// -1 means the SELECT button has highlighted no pot; otherwise it indexes
        /// availableFishSpots.
        /// </summary>
        private int currentSpotIndex = -1;
        private FG2Slot_PickPot currentSpot;
        private FG2Slot_PickPot selectedSpot;
        private bool isAnticipation;

        /// <summary>
        /// Pots not yet picked this round. It is a copy, so removing a pot leaves fishSpots intact.
        /// </summary>
        private List<FG2Slot_PickPot> availableFishSpots;
        RoutineCancelToken valuePopupDisplayRoutine;

        protected override void Start()
        {
            base.Start();
            // Yielding waitPick in MainRoutine blocks until PickSpot clears waitingPick.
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
            totalPicks = gridData.PotPicks;
            currentPick = 0;
            // Anticipation effects are used only in rounds of three or more picks.
            if(totalPicks >= 3)
            {
                isAnticipation = true;
            }
            else
            {
                isAnticipation = false;
            }
            (welcomePopup as FG2Slot_PopupIntroStandard).SetWelcomeText(string.Format("{0} PICK{1}", totalPicks, totalPicks > 1 ? "S" : string.Empty));
            infoPanel.SetInitialState(totalPicks, gameController.CurrentWager, gameController.CashAmount, currentPick);
            SplitPrize(gridData.totalPrize, totalPicks);
            // The list is rebuilt before ResetPots and ResetSpotsAnimState walk it, so every pot,
            // including those picked last round, is reset.
            availableFishSpots = new List<FG2Slot_PickPot>(fishSpots);
            ResetPots();
            ResetSpotsAnimState();
            // The pots stay disabled until MainRoutine enables them once the welcome popup has
            // closed.
            SetFishSpotInteract(false);
        }

        private void SplitPrize(int totalPrize, int picks)
        {
            // One value per pick, used in order by MainRoutine and Skip; index i is the value
            // revealed on pick i.
            winValues = PulltabsUtility.SplitValue(totalPrize, picks, true);
        }

        #region Transitions
        protected override IEnumerator TransitionInRoutineInternal()
        {
            transitionVideoPlayer.Play(transtionInClip);
            transitionIntroSfx.Play();
            m_BonusGameVideoPlayer.Play();
            // Once the transition passes frame 54, the in-point event is raised and the base-game
            // video stops; the routine then waits for the transition to finish.
            while (transitionVideoPlayer.VideoPlayer.frame <= 54)
            {
                yield return null;
            }
            InvokeOnBonusTransitionInPointReach();
            m_BaseGameVideoPlayer.Stop();
            yield return transitionVideoPlayer.waitWhilePlaying;

            welcomePopup.Show();
            // The welcome popup's close button becomes available two seconds after the popup
            // opens.
            yield return new WaitForSeconds(2f);
            (welcomePopup as FG2Slot_PopupIntroStandard).EnableCloseButton(true);

            yield return welcomePopup.WaitWhileOpen;
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            endPopup.Show();
            transitionVideoPlayer.Play(transtionOutClip);
            transitionOutroSfx.Play();
            m_BaseGameVideoPlayer.Play();
            while (transitionVideoPlayer.VideoPlayer.frame <= 54)
            {
                yield return null;
            }
            m_BonusGameVideoPlayer.Stop();
            InvokeOnBonusTransitionOutPointReach();
            yield return transitionVideoPlayer.waitWhilePlaying;
            // After the outro video, only the pots that were picked play their outro.
            foreach (var spot in fishSpots)
            {
                if(!availableFishSpots.Contains(spot))
                {
                    spot.PlayOutro();
                }
            }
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
        #endregion

        public void EnableInteraction()
        {
            // Calls EnablePots by name after a one second delay.
            Invoke("EnablePots", 1f);
        }

        private IEnumerator PlayAnticipation()
        {
            // Plays anticipation on a random unpicked pot, waits that length plus a random extra,
            // and repeats while isAnticipation stays true. Clearing the flag ends the loop after
            // the current wait.
            float sfxTime = availableFishSpots[UnityEngine.Random.Range(0, availableFishSpots.Count)].PlayAnticipation();
            yield return new WaitForSeconds(sfxTime + UnityEngine.Random.Range(4f, 1f));
            if(isAnticipation)
            {
                StartCoroutine(PlayAnticipation());
            }
        }

        private void EnablePots()
        {
            SetFishSpotInteract(true);
        }

        protected override IEnumerator MainRoutine()
        {
            // If the round was skipped before this routine started, Skip handles the whole round.
            if (isSkipped)
            {
                yield break;
            }

            yield return welcomePopup.WaitWhileOpen;
            SetFishSpotInteract(true);

            for (int i = 0; i < totalPicks; i++)
            {
                infoPanel.SetActivePrompt(true);
                popupIntroSfx.Play();
                waitingPick = true;
                OnWaitingPickEvent?.Invoke();
                // Set before the pick, so PickSpot can write this value onto whichever pot is
                // chosen.
                fishValue = winValues[i];

                // Under autoplay a random pot is picked at once; otherwise hardware buttons go to
                // OnHardwareControlEvent until a pick is made.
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
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.BONUS_SELECT_PLAY_BUTTONS);

                // With three picks, currentPick is 1 after the first pick, and PickSpot uses that
                // to start anticipation during the second pick. After the third pick it is 3, and
                // the loop breaks below.
                currentPick++;
                infoPanel.SetPlay(currentPick);
                SetFishSpotInteract(false);
                yield return YieldInstructionUtility.RequestWaitForSeconds(2f);
                // On the last pick, the unpicked pots have their selection value set to 0.
                if(currentPick >= totalPicks)
                {
                    foreach (var pot in availableFishSpots)
                    {
                        pot.SelectionValue = 0f;
                    }
                }

                currentWinCash += winValues[i];
                infoPanel.SetTotalWin(currentWinCash);

                valuePopup.SetPreyFish(fishPreyIndex);

                valuePopup.SetValue(fishValue);

                ResetSpotsAnimState();
                if(currentPick == totalPicks)
                {
                    foreach (var pot in availableFishSpots)
                    {
                        pot.DimPot();
                    }
                    // Leaving here on the last pick skips re-enabling the pots.
                    break;
                }
                SetFishSpotInteract(true);


            }
            (endPopup as FG2Slot_EndPopupEagleFishing).SetValue(currentWinCash);
            // Stops the anticipation loop at its next check.
            isAnticipation = false;
            bonusMainCoroutine = null;
        }

        protected override IEnumerator EndRoutine()
        {
            SetFishSpotInteract(false);
            // Clearing the flag ends the anticipation loop after its current wait.
            isAnticipation = false;
            StopCoroutine(PlayAnticipation());
            yield return WaitForSecondsCustom.Get(0.5f);
            BonusBase.logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");
            InvokeOnTransitionOutStartEvent();
            yield return TransitionOutRoutineInternal();
            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
            yield break;
        }


        public void OnSpotPick(FG2Slot_PickPot selectedSpot)
        {
            ResetSpotsAnimState();
            PickSpot(selectedSpot);
        }

        private void SelectNextSpot()
        {
            if (waitingPick)
            {
                // Removes the highlight from the previous pot before moving on.
                if (currentSpotIndex >= 0)
                {
                    selectedSpot.SelectSpot(false);
                }

                // Cycles with wrap-around: with 4 available pots the index goes -1, 0, 1, 2, 3, 0.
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
            // Needs at least one available pot; integer Random.Range excludes its upper bound, so
            // the index falls inside the list.
            int index = UnityEngine.Random.Range(0, availableFishSpots.Count);
            currentSpot = availableFishSpots[index];
            PickSpot(currentSpot);
        }

        private void PickSpot(FG2Slot_PickPot selectedSpot)
        {
            SetFishSpotInteract(false);
            selectedSpot.Interactable = false;
            currentSpot = selectedSpot;
            // A pot that was already picked is ignored, so a repeated click cannot count twice.
            if (availableFishSpots.Contains(currentSpot))
            {
                availableFishSpots.Remove(currentSpot);
                OnPickEvent?.Invoke(currentSpot);
                // Releases MainRoutine from waitPick.
                waitingPick = false;
                currentSpotIndex = -1;
                currentSpot.WinMessage = PulltabsUtility.FormatCash(fishValue);
                currentSpot.ShowText = true;
                currentSpot.Splash();
                // currentPick is 1 during the second pick, so anticipation starts then, and only
                // in rounds of three or more picks.
                if (isAnticipation && currentPick == 1)
                {
                    StartCoroutine(PlayAnticipation());
                }
            }
        }

        private void ResetPots()
        {
            foreach (var pot in availableFishSpots)
            {
                pot.SelectionValue = 1f;
                pot.WinMessage = null;
                pot.ShowText = false;
                pot.SpriteButton.ForcePressedRelease();
            }
        }

        private void SetFishSpotInteract(bool state)
        {
            // Enabling is refused while the welcome popup is open; disabling always goes through.
            if (welcomePopup.IsOpen & state)
            {
                return;
            }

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

        protected override void Skip()
        {
            // Each remaining pick is revealed on a random unpicked pot with its own value. There
            // must be at least as many unpicked pots as remaining picks.
            for (int i = currentPick; i < totalPicks; i++)
            {
                fishValue = winValues[i];
                PickRandomSpot();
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

            // The panel and the end popup jump to the final state: all picks used and the full
            // prize.
            infoPanel.SetPlay(totalPicks);
            (endPopup as FG2Slot_PopupValueBase).SetValue(prize);
            StartCoroutine(EndRoutine());
            return;
        }

        private void OnHardwareControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_DOWN:
                {
                    if (controlEvent.action == ButtonAction.SELECT)
                    {
                        SelectNextSpot();
                    }

                    if (controlEvent.action == ButtonAction.PLAY)
                    {
                        // Pressing PLAY picks the highlighted pot, or a random one if none is
                        // highlighted. In both cases the welcome popup is closed first unless it
                        // is already closing.
                        if (currentSpotIndex == -1)
                        {
                            if (!welcomePopup.IsClosing)
                            {
                                welcomePopup.Close();
                            }
                            PickRandomSpot();
                        }
                        else
                        {
                            if (!welcomePopup.IsClosing)
                            {
                                welcomePopup.Close();
                            }
                            OnSpotPick(selectedSpot);
                        }
                    }
                    break;
                }
                // Under autoplay, a state update closes the welcome popup unless it is already
                // closing.
                case ControlEventType.STATE_UPDATE:
                {
                    if (Singleton<AutoplayTerminal>.Instance != null &&
                       Singleton<AutoplayTerminal>.Instance.Active == true &&
                       !welcomePopup.IsClosing)
                    {
                        welcomePopup.Close();
                        return;
                    }
                    break;
                }
            }
        }
    }
}
