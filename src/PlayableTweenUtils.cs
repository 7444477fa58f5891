/*
 * Helpers for staggered tweens: they spread one time across several items with a per-item delay,
 * and sort indices into repeating groups of matches and gaps.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

public static class PlayableTweenUtils
{
    public static void DelayedTime<T>(Playable playable, int itensCount, Action<(T[] behaviours, float[] curvesValues, float[] weights, int index)> onItemProcess)
        where T : DelayedTweenBehaviour, new()
    {
        var itensLength = playable.GetInputCount();
        var curvesValues = new float[itensLength];
        var weights = new float[itensLength];
        var behaviours = new T[itensLength];

        var scripts = new ScriptPlayable<T>[itensLength];
        var times = new double[itensLength];

        for (var i = 0; i < itensLength; i++)
        {
            scripts[i] = (ScriptPlayable<T>)playable.GetInput(i);
            behaviours[i] = scripts[i].GetBehaviour();
            times[i] = scripts[i].GetTime();
        }

        // The same arrays are overwritten for every item, so the callback must use their contents
        // before it returns.
        for (var itemIdx = 0; itemIdx < itensCount; itemIdx++)
        {
            for (var clipIdx = 0; clipIdx < itensLength; clipIdx++)
            {
                var originalTime = times[clipIdx];
                var script = scripts[clipIdx];
                var behaviour = behaviours[clipIdx];

                var delayedDuration = behaviour.delay * (itensCount - 1);
                var delayIdx = behaviour.reverse ? itensCount - 1 - itemIdx : itemIdx;
                // Example: delay 0.25 with 3 items gives delayedDuration 0.5; for item 1 at
                // originalTime 1 and clipDuration 2, itemTime is 1*1.5 - 0.25*1*2 = 1.0.
                var itemTime = originalTime * (1 + delayedDuration) - behaviour.delay * delayIdx * behaviour.clipDuration;

                script.SetTime(itemTime);

                var t = Mathf.Clamp01((float)(script.GetTime() / behaviour.clipDuration));
                var curveTime = behaviour.backwards ? 1f - t : t;
                curvesValues[clipIdx] = behaviour.EvaluateCurrentCurve(curveTime);
                weights[clipIdx] = playable.GetInputWeight(clipIdx);

                // Restoring the clip's time means every item is shifted from the clip's real time
                // and not from the previous item's shifted time.
                script.SetTime(originalTime);
            }

            onItemProcess?.Invoke((behaviours, curvesValues, weights, itemIdx));
        }
    }

    public static void DelayedTime(int count, float time, float delay = 0, bool reverse = false, Action<int, float> onTimeUpdated = null)
    {
        for (var i = 0; i < count; i++)
        {
            var delayedDuration = delay * (count - 1);
            var delayIdx = reverse ? count - 1 - i : i;
            // Example: count 3 and delay 0.5 give delayedDuration 1; at time 0.5 the items get
            // 1.0, 0.5 and 0, clamped to the 0 to 1 range.
            var itemTime = Mathf.Clamp01(time * (1 + delayedDuration) - delay * delayIdx * 1);
            onTimeUpdated?.Invoke(i, itemTime);
        }
    }

    public static void IntercalatedIndex(int index, int each, int offset, int spaceBetween, Action<int> onMatch, Action<int> onNonMatch)
    {
        // Mathf.Repeat keeps the value non-negative even for a negative offset; with each 2,
        // spaceBetween 1 and offset 0, indices 0 and 1 match, 2 does not, and 3 matches again.
        var value = (int)Mathf.Repeat(index + offset, each + spaceBetween);
        if (value < each) onMatch?.Invoke(index);
        else onNonMatch?.Invoke(index);
    }
}
