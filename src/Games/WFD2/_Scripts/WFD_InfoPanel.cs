using System.Collections;
using _Core._Scripts;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using DG.Tweening;
using QuavoVia.Pool;
using TMPro;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    /// <summary>
    /// Info Panel.
    /// </summary>
    public class WFD_InfoPanel : InfoPanelBase
    {
        [SerializeField] private AnimationCurve rollupWinCurve;
        
        [Header("Roluup")]
        [SerializeField] private CustomAudioClip RollupLoopSfx;
        protected AudioPoolObject rollUpSfxPoolObject;
        [SerializeField] private CustomAudioClip rollUpEndedCustomAudioClip;

        /// <summary>
        /// Update.
        /// </summary>
        protected override void UpdatePlays() {
            // With currentPlay 3 and totalPlays 10 this gives "3 <size=80%> DE </size> 10". The
            // rich-text tag shrinks the separator.
            var playsString = string.Format("{0} <size=80%> DE </size> {1}", currentPlay, totalPlays);
            playsText?.SetText(playsString);
            InvokeOnPlaysValueChanged(playsString);
        }

        /// <summary>
        /// Update.
        /// </summary>
        public override void SetTotalWin(int totalWin) {
            var totalWinString = totalWin.FormatCash();
            totalWinText?.SetText(totalWinString);
            InvokeOnTotalWinValueChanged(totalWinString);
            logger.PLAYER_INFO(LogCategory.MESSAGES, "Set Total Win: ", totalWinString);
            
            // Punches the scale by 20% over 0.25 s.
            totalWinText?.transform.DOPunchScale(Vector3.one * 0.2f, 0.25f);

            // After the same 0.25 s, the scale is forced back so that repeated punches can't leave
            // it at an odd size.
            InvokeAlternatives.Invoke(this, 0.25f, () =>
            {
                totalWinText?.transform.DOScale((Vector2.one), 0);
            });
        }

        /// <summary>
        /// Sets the current and total win icons.
        /// </summary>
        /// <param name="currentWin">Current win.</param>
        /// <param name="totalWin">Total win.</param>
        public void SetTotalWinRollup(int currentWin, int totalWin)
        {
            // Each call starts a new coroutine and earlier ones keep running.
            StartCoroutine(SetTotalWinRollupCoroutine(currentWin, totalWin));
        }
        
        /// <summary>
        /// Sets the current and total win icons.
        /// </summary>
        /// <param name="currentWin">Current win.</param>
        /// <param name="totalWin">Total win.</param>
        private IEnumerator SetTotalWinRollupCoroutine(int currentWin, int totalWin) {
            // The roll-up always lasts about one second, whatever the amount.
            // Each roll-up keeps its own source, so a later call cannot leave this one playing.
            AudioPoolObject rollUpSfx = rollUpSfxPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(RollupLoopSfx, EAudioType.SFX);
            for (float time = 0; time < 1; time += Time.deltaTime)
            {
                // The curve maps time to a fraction of the gap. From 100 to 500 with a curve value
                // of 0.5 the text shows 300. The cast truncates.
                var totalWinString = ((int)Mathf.Lerp(currentWin, totalWin, rollupWinCurve.Evaluate(time))).FormatCash();
                totalWinText?.SetText(totalWinString);
                yield return YieldInstructionUtility.WaitForUpdate;
            }
            // The loop can end with time just under 1, so the exact total is written after the
            // sound stops. This path never raises the total-win changed event.
            Singleton<SoundManager>.Instance.StopSource(rollUpSfx);
            totalWinText?.SetText(totalWin.FormatCash());
            rollUpEndedCustomAudioClip?.Play();
        }
        
        /// <summary>
        /// Update.
        /// </summary>
        public void SetTotalWinOnSKip(int totalWin) {
            // Same as SetTotalWin but without the punch animation.
            var totalWinString = totalWin.FormatCash();
            totalWinText?.SetText(totalWinString);
            InvokeOnTotalWinValueChanged(totalWinString);
            logger.PLAYER_INFO(LogCategory.MESSAGES, "Set Total Win: ", totalWinString);
        }
    }
}
