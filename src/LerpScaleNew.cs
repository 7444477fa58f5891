/*
 * Interpolates a target's local scale between start and end without clamping, using this transform
 * when no target is assigned.
 */
using UnityEngine;

public sealed class LerpScaleNew : LerpStartEndBase<Vector3>
{
    [SerializeField] private Transform target;

    public override void Initialize(bool update = true)
    {
        if (target == null)
        {
            target = transform;
        }

        base.Initialize(update);
    }

    protected override void GetDefaultValues()
    {
        // Both ends start at the current scale, so nothing visibly changes until start or end is
        // edited.
        start = end = (target != null ? target : transform).localScale;
    }

    protected override void OnLerp(float t)
    {
        if (target == null)
        {
            return;
        }

        target.localScale = Vector3.LerpUnclamped(start, end, t);
    }
}
