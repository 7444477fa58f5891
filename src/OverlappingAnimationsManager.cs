/*
 * Advances a list of animations by building one frame snapshot of Unity's timing values and
 * passing that same snapshot to every animation. All animations therefore see identical times
 * within a call. Animate runs only when a caller or subclass invokes it.
 */
using System.Collections.Generic;
using UnityEngine;
using SlotsGame.Utility;

public class OverlappingAnimationsManager : MonoBehaviour
{
    #region ReUsed Variables

    private List<AnimationSettings> animations;

    private float value_Weight;
    private float value_Interpolated;

    #endregion

    #region Reusable Methods

    protected virtual void Animate()
    {
        var frameData = new Data_Frame
        {
            time = Time.time,
            time_Delta = Time.deltaTime,
            time_Delta_Smooth = Time.smoothDeltaTime,
            time_Delta_Fixed = Time.fixedDeltaTime
        };

        {
            // The count is read once before the loop.
            var count = animations.Count;
            for (int i = 0; i < count; i++)
            {
                var animation = animations[i];
                animation.Animate(frameData);
            }
        }
    }

    #endregion
}
