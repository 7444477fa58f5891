/*
 * Moves a target between start and end positions without clamping, in local or world space, and
 * reports each position through OnValueChange.
 */
using UnityEngine;

public class LerpPosition : LerpStartEndBase<Vector3>
{
    [SerializeField] private bool localPosition = true;
    [SerializeField] private Transform target;

    public override void Initialize(bool update = true)
    {
        // target must be set before base.Initialize, which may call GetDefaultValues.
        if (target == null)
        {
            target = transform;
        }

        base.Initialize(update);
    }

    protected override void GetDefaultValues()
    {
        if (localPosition)
        {
            // Both ends start at the current position, so the target stays where it is until start
            // or end is edited.
            start = end = target.localPosition;
        }
        else
        {
            start = end = target.position;
        }
    }

    protected override void OnLerp(float t)
    {
        Vector3 lerpValue = Vector3.LerpUnclamped(start, end, t);

        if (localPosition)
        {
            target.localPosition = lerpValue;
        }
        else
        {
            target.position = lerpValue;
        }

        OnValueChange?.Invoke(lerpValue);
    }
}
