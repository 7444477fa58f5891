/*
 * Picks the growing-win tier and drives the roll-up count. On start it plays an intro sound, runs
 * the base start, shows the spine object and sets BigWin, SuperWin or MegaWin by comparing the
 * target prize with two tier thresholds. Each frame the shown prize counts from zero toward the
 * target over rollUpDuration, and an outro sound follows the roll-up's end.
 */
using _Core._Scripts.Entities;
using UnityEngine;

namespace Games.RTR2._Scripts
{
public class DFR2_GrowingWin : GrowingWinBaseStateController
{
    [SerializeField]
    GameObject spineRef;
    
    protected override void StartGrowingWin()
    {
        Singleton<SoundManager>.Instance.PlaySingle("DFR2_big_win_intro");
        base.StartGrowingWin();
        
        int bigWinThreshold = GetThreshold(GrowingWinStateKind.SuperWin);
        int hugeWinThreshold = GetThreshold(GrowingWinStateKind.MegaWin);
        
        spineRef.SetActive(true);
        
        // Each threshold belongs to the higher tier, so a prize equal to the super win threshold
        // is SuperWin.
        if (targetPrize < bigWinThreshold)
            CurrentState = GrowingWinStateKind.BigWin;
        else if (targetPrize < hugeWinThreshold)
            CurrentState = GrowingWinStateKind.SuperWin;
        else
            CurrentState = GrowingWinStateKind.MegaWin;
    }

    protected override void ProcessRollup()
        {
            // A start time of -1 means no roll-up is running, so nothing is updated.
            if (rollUpStartedTime == -1f)
                return;

            // Example: rollUpDuration 2 and 1 second elapsed gives t 0.5, so a target of 1000
            // shows 500; the clamp stops t from passing 1 after the duration.
            var t = Mathf.Clamp01((Time.time - rollUpStartedTime) / rollUpDuration);
            int value = (int) Mathf.Lerp(0, targetPrize, t);

            // The prize text is only rewritten on frames where the truncated value has changed.
            if (currentPrize != value)
                SetPrizeText(value);
            currentPrize = value;

            // The roll-up ends when its time is up or when skipGrowingWin is set, and in both
            // cases FinishRollUp runs before the outro sound.
            if (Time.time >= rollUpStartedTime + rollUpDuration || skipGrowingWin)
            {
                FinishRollUp();
                Singleton<SoundManager>.Instance.PlaySingle("DFR2_big_win_outro");
            }
        }
}
}
