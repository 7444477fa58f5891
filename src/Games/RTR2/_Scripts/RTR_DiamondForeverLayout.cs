/*
 * Drives the free-play bar of a bonus round: a "current DE total" play counter, a running win
 * total and the enabled state of a skip button. Setup must run first to store the play count and
 * clear the fields. Each UpdateNumberOfPlays then advances the counter and raises
 * OnCurrentPlayUpdateEvent with the plays remaining. UpdateWinValue adds prizes to the total with
 * a scale pop and a sound, until Skip shows a final prize, jumps the counter to the end and causes
 * later win updates to be ignored.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_DiamondForeverLayout : MonoBehaviour
    {
        [Header("BUTTON BAR")]
        // Win label from the game.
        [SerializeField] private TextMeshProUGUI winField = null;
        [SerializeField] private TextMeshProUGUI playsLeftCounterField = null;
        [SerializeField] private ImageButton skipButton;

        private int currentPlay;
        private int totalPlay;
        private int totalPrizeCollected;
        private bool skipped;

        public ImageButton SkipButton => skipButton;

        public event System.Action<int> OnCurrentPlayUpdateEvent;

        private void Awake()
        {
            transform.localPosition = Vector3.zero;
        }

        public void Setup(int initialFreeplays)
        {
            skipped = false;
            totalPlay = initialFreeplays;
            currentPlay = 0;
            totalPrizeCollected = 0;

            winField.SetText("");
            UpdatePlayField(currentPlay);
            ActivateSkipButton(false);
        }

        public void UpdateNumberOfPlays()
        {
            currentPlay++;
            UpdatePlayField(currentPlay);
        }

        public void UpdateWinValue(int prizeWin)
        {
            // After Skip the final prize is already shown, so further per-prize additions are
            // dropped rather than overwriting it.
            if (skipped) return;

            totalPrizeCollected += prizeWin;
            SetPrizeValue(totalPrizeCollected, true);
        }

        /// <summary>
        /// Repeated calls do nothing; the first one sets currentPlay to totalPlay, so listeners of
        /// OnCurrentPlayUpdateEvent receive 0 remaining.
        /// </summary>
        public void Skip(int finalPrize)
        {
            if (skipped) return;

            skipped = true;
            SetPrizeValue(finalPrize);
            currentPlay = totalPlay;
            UpdatePlayField(currentPlay);
        }

        public void ActivateSkipButton(bool state)
        {
            skipButton.Disabled = !state;
        }

        private void UpdatePlayField(int current)
        {
            // For example, current 3 and totalPlay 10 shows "3 DE 10", and the event receives 7,
            // the plays remaining.
            playsLeftCounterField.SetText($"{current} DE {totalPlay}");
            OnCurrentPlayUpdateEvent?.Invoke(totalPlay - current);
        }

        private void SetPrizeValue(int value, bool popAnimation = false)
        {
            winField.text = value.FormatCash();
            winField.SetText(value.FormatCash());

            // Unity cannot start a coroutine on an inactive object, so the pop is skipped while
            // this layout is hidden.
            if (popAnimation && gameObject.activeInHierarchy)
                StartCoroutine(PopWinfield());
        }

        IEnumerator PopWinfield()
        {
            Singleton<SoundManager>.Instance.PlaySingle("DFR2_Diamond_coin_addition");

            if (!winField.gameObject.activeInHierarchy)
                yield break;

            yield return winField.transform.DOScale(1.2f, 0.15f).WaitForCompletion();
            yield return winField.transform.DOScale(1f, 0.1f).WaitForCompletion();
        }
    }
}
