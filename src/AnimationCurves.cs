/*
 * Supplies three two-key curves from (0,0) to (1,1) that differ only in their end tangents; every
 * getter call builds a new curve, so a caller can edit it without affecting other callers.
 */
using UnityEngine;

public static class AnimationCurves
{
    public static AnimationCurve EaseEase
    {
        get
        {
            return new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));

        }
    }

    public static AnimationCurve EaseIn
    {
        get
        {
            return new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0));

        }
    }

    public static AnimationCurve EaseOut
    {
        get
        {
            return new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2));

        }
    }
}
