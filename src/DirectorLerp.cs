/*
 * Scrubs a PlayableDirector to a point in its timeline from the lerp value instead of letting it
 * play, evaluating the director each time the value changes.
 */
using UnityEngine;
using UnityEngine.Playables;

public class DirectorLerp : LerpComponentBase<PlayableDirector>
{
    [SerializeField] private bool timeRepeat = true;

    protected override void Awake()
    {
        base.Awake();

        // With auto play off and manual update mode, the director only moves when OnLerp sets its
        // time and calls Evaluate; Hold keeps the last frame when the time reaches the end.
        component.playOnAwake = false;
        component.timeUpdateMode = DirectorUpdateMode.Manual;
        component.extrapolationMode = DirectorWrapMode.Hold;
    }

    protected override void OnLerp(float t)
    {
        if (component == null)
        {
            component = GetComponent<PlayableDirector>();

            if (component == null)
            {
                return;
            }
        }

        double duration = component.duration;

        if (timeRepeat)
        {
            // Wraps t into 0..1, so 1.25 becomes 0.25 and exactly 1 wraps back to 0, the start of
            // the timeline.
            t = Mathf.Repeat(t, 1.0f);
        }

        component.time = MathExtensions.LerpDouble(0.0, duration, t);
        component.Evaluate();
    }
}
