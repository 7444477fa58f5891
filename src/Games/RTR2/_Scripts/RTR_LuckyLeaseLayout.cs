/*
 * Runs the Lucky Lease bonus panel: a "current DE max" play counter, a running win total with a
 * short pop tween, and a skip button. Setup resets state for a new bonus, UpdateNumberOfPlays and
 * UpdateWinValue advance it, and Skip jumps straight to the final prize and last play, after which
 * further win updates are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts
{
    public class RTR_LuckyLeaseLayout : MonoBehaviour
    {
        #region Events

        /// <summary>
        /// Raised with the number of plays remaining, MaxNumberPlays minus the current play, on
        /// every counter refresh.
        /// </summary>
        public event System.Action<int> OnCurrentPlayUpdateEvent;
        public event System.Action OnSkip;
        #endregion

        [Header("BUTTON BAR")]
        [SerializeField] private GameObject canvasParent;

        #region Inspector

        [SerializeField]
        private TextMeshProUGUI winField;
        [SerializeField]
        private TextMeshProUGUI playsLeftCounterField;

        [SerializeField]
        private ImageButton skipButton;
        
        public ImageButton SkipButton
        {
            get { return skipButton; }
        }

        #endregion

        public int MaxNumberPlays;

        [SerializeField]
        private PlayableDirector playCounterLightsweepAnimation;

        private int currentPlay = 0;

        private int totalPrizeCollected = 0;

        private bool skipped = false;

        /// <summary>
        /// Awake turns the canvas on and Start turns it off after the first frame ends, so it is
        /// active only through that first frame.
        /// </summary>
        IEnumerator Start()
        {
            yield return YieldInstructionUtility.WaitForEndOfFrame;
            canvasParent.SetActive(false);
        }
        private void Awake()
        {
            transform.localPosition = Vector3.zero;
            canvasParent.SetActive(true);
        }

        public void Setup(int initialFreeplays)
        {
            skipped = false;
            // The counter starts at the given value rather than zero; the skip button stays
            // disabled until ActivateSkipButton(true).
            currentPlay = initialFreeplays;
            totalPrizeCollected = 0;

            winField.SetText("", true);
            UpdatePlayField(currentPlay);

            ActivateSkipButton(false);

        }

        public void UpdateNumberOfPlays()
        {
            currentPlay++;
            UpdatePlayField(currentPlay);
        }

        public void ResetNumberOfPlays()
        {

            currentPlay = 0;
            UpdatePlayField(currentPlay);
        }

        public void UpdateWinValue(int prizeWin)
        {
            // After Skip the shown total is the final prize, so later increments are dropped to
            // keep that value on screen.
            if (skipped)
            {
                return;
            }

            totalPrizeCollected += prizeWin;
            SetPrizeValue(totalPrizeCollected, true);
        }

        public void Skip(int finalPrize)
        {
            if (!skipped)
            {
                // The flag makes Skip act once per Setup; repeat calls do nothing and OnSkip fires
                // only once.
                skipped = true;
                SetPrizeValue(finalPrize, false);
                // Setting the counter to MaxNumberPlays makes the event report 0 plays left.
                currentPlay = MaxNumberPlays;
                UpdatePlayField(currentPlay);
                OnSkip?.Invoke();
            }
        }

        public void ActivateSkipButton(bool state)
        {
            skipButton.Disabled = !state;
        }

        private void UpdatePlayField(int current)
        {
            // With MaxNumberPlays 5 and current 2 the label reads "2 DE 5" and the event receives
            // 3.
            playsLeftCounterField.SetText(string.Format("{0}",current) + " DE "+ string.Format("{0}",MaxNumberPlays), true);
            OnCurrentPlayUpdateEvent?.Invoke(MaxNumberPlays - current);
        }

        private void SetPrizeValue(int value, bool popAnimation = false)
        {
            winField.text = PulltabsUtility.FormatCash(value, false);
            winField.SetText(PulltabsUtility.FormatCash(value, false), true);

            // StartCoroutine needs an active object, so while the panel is hidden the value
            // changes without the pop.
            if (popAnimation && gameObject.activeInHierarchy)
            {
                StartCoroutine(PopWinfield());
            }

        }

        IEnumerator PopWinfield() {
            if (!winField.gameObject.activeInHierarchy)
            {
                yield break;
            }
            // Grows to 1.2 scale in 0.15 s, then back to 1 in 0.1 s.
            yield return winField.transform.DOScale(1.2f, 0.15f).WaitForCompletion();
            yield return winField.transform.DOScale(1.0f, 0.1f).WaitForCompletion();
        }
    }
}
