/*
 * Extends the base layout with a teleprompter message hook, a coin shower on win text changes, and
 * a custom win rollup. The rollup counts the win field up along a curve, pops the cash field and
 * then settles the cash output. When a big-win sequence or a direct SetWinText call has already
 * shown the final win, the firelinkBonus flag makes the next rollup skip the count and go straight
 * to the pop and cash update.
 */
using System;
using System.Collections;
using com.telbeno.cabinet;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_GameLayout : GameLayout
    {
        [SerializeField] private WFD_Teleprompter teleprompter;
        [SerializeField] private string monoSpacesDraftTextWithComma;
        [SerializeField] private string monoSpacesDraftText;
        [SerializeField] private ParticleSystem coinShower;
        [SerializeField] private double monoSpaceSize = 80;
        [SerializeField] private bool forceMonoSpaced = true;
        [SerializeField] private double setCashTime = 0.8f;
        /// <summary>
        /// Set by SetWinText once the final value is on screen. It is cleared after each rollup and
        /// on interrupt, so it affects only the next rollup.
        /// </summary>
        private bool firelinkBonus = false;
        private bool cashSet = false;
        public void ShowSpecificMessage(string message)
        {
            if (teleprompter.gameObject.activeInHierarchy)
            {
                teleprompter?.SendMessage(message);
            }
        }

        protected override IEnumerator WinAmountRollup_Routine(LayoutRollupData rollupData)
        {
            currentRollupData = rollupData;
            rollupLouderAndLonger = rollupData.louderAndLonger;

            // The count starts from a zero display unless the final value is already shown.
            if (!firelinkBonus)
            {
                SetWinOutputText(0.FormatCash());
            }

            SetWinVisibility(true);

            RollupStart(rollupData);

            yield return _Core._Scripts.Utility.YieldInstructionUtility.WaitForUpdate;

            yield return _Core._Scripts.Utility.YieldInstructionUtility.WaitForUpdate;

            if (!bigWinUI.Active)
                rollupSfxTimeline = SoundManager.Instance.PlayTimeline(RollupLoopSfx);
            if (!firelinkBonus)
            {
                // The count runs on accumulated frame time, so it lasts about one second. For
                // example, with a total of 5000 and a curve value of 0.25 at t = 0.5, the field
                // shows 1250. The exact total is written after the loop because t stops short of
                // 1.
                for (float t = 0; t < 1f; t += Time.deltaTime)
                {
                    int winAmount = (int)Mathf.Lerp(0, rollupData.totalWinAmount, RollupCashCurve.Evaluate(t));

                    SetWinOutputText(winAmount.FormatCash());

                    yield return _Core._Scripts.Utility.YieldInstructionUtility.WaitForUpdate;
                }

                SetWinOutputText(rollupData.totalWinAmount.FormatCash());
            }


            // cashSet is reset before the pop, so TransformScaleAnimation can set the cash output
            // at most once during this pop. The cash is set again after the pop regardless.
            cashSet = false;
            scaleRoutine = StartCoroutine(ScaleCashField());
            EndRollupSfx();
            yield return scaleRoutine;
            SetCashOutput(rollupData.targetCash.FormatCash());
            firelinkBonus = false;
            RollupEnd(rollupData.playID);
        }

        public override void InterruptRollup(Action onInterrupted)
        {
            firelinkBonus = false;
            base.InterruptRollup(onInterrupted);
        }

        protected override void EndRollupSfx()
        {
            if (bigWinUI.Active)
                return;

            SoundManager.Instance.StopSource(rollupSfxTimeline);
            SoundManager.Instance.PlaySingle(RollupEndSfx);
        }

        protected override void SetWinOutputText(string text)
        {
            // The coin shower plays for any non-empty text except the literal zero-amount string.
            if (text != string.Empty && text != "R$ 0,00")
            {
                coinShower.Play();
            }
            base.SetWinOutputText(text);

            InvokeWinOutputChangedEvent(text);
        }

        protected virtual string GetFormattedPrize(string value)
        {
            value = value.Replace("R$", "");

            if (!forceMonoSpaced)
                return $"<size=90%>$</size>{value}";

            // The currency prefix is removed, and the rest is split on both separators. For
            // example, "1.234,56" gives three parts and uses the comma template, while "12,50"
            // gives two parts and uses the plain one.
            string[] parts = value.Split('.', ',');

            if (parts.Length > 2)
                return string.Format(monoSpacesDraftTextWithComma, monoSpaceSize, parts[0], parts[1], parts[2]);
            else
                return string.Format(monoSpacesDraftText, monoSpaceSize, parts[0], parts[1]);
        }

        IEnumerator ScaleCashField()
        {
            return CoroutineUtility.CurveRoutine(popDuration, popCurve, (t, v) =>
            {
                TransformScaleAnimation(t, v, cashOutput.transform);
            });
        }

        void TransformScaleAnimation(float t, float v, Transform target)
        {
            target.transform.localScale = (rollupDefaultTextScale * v);
            // During the pop, the target cash is written once, guarded by cashSet, when t rounded
            // to one decimal equals setCashTime.
            if (!cashSet && Math.Round(t, 1) == setCashTime)
            {
                cashSet = true;
                SetCashOutput(currentRollupData.Value.targetCash.FormatCash());
            }
        }

        protected override void SetWinWithRollup(int nextValue, int startCash, int targetCashValue, bool skipBigWin)
        {
            // skipBigWin is not used here. The play ID is the current play's guid, or a default
            // Guid when no play is active.
            rollupRoutine = StartCoroutine(WinAmountRollup_Routine(new LayoutRollupData(startCash, targetCashValue, nextValue, false, com.telbeno.cabinet.Cabinet.model.currentPlay?.guid ?? new Guid())));
        }

        public void SetWinText(int value)
        {
            firelinkBonus = true;
            SetWinOutputText(value.FormatCash());
            SetWinVisibility(true);
        }

        protected override void SetupGrowingWinAndRollupBehaviour(bool skipBigWin, int startCash, int targetCashValue, int nextValue)
        {
            // If BigWinSequence reports that it is handling the win, this method returns and the
            // callback later shows the final value with SetWinText before the rollup. That makes
            // the rollup skip its count. Otherwise the rollup runs straight away.
            if (bigWinUI.BigWinSequence(nextValue, () =>
            {
                SetWinText(nextValue);
                SetWinWithRollup(nextValue, startCash, targetCashValue, skipBigWin);
            }))
            { return; }

            SetWinWithRollup(nextValue, startCash, targetCashValue, skipBigWin);
        }
    }
}
