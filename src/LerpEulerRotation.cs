/*
 * Rotates a target by interpolating Euler angles between start and end, in local or world space,
 * and reports the angles through OnValueChange.
 */
using UnityEngine;

public class LerpEulerRotation : LerpStartEndBase<Vector3>
{
    [SerializeField] private bool localRotation = true;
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
        if (localRotation)
        {
            start = end = target.localEulerAngles;
        }
        else
        {
            start = end = target.eulerAngles;
        }
    }

    protected override void OnLerp(float t)
    {
        // Angles are lerped component by component, so going from 350 to 10 passes through 180
        // rather than 0.
        Vector3 lerpValue = Vector3.LerpUnclamped(start, end, t);

        if (localRotation)
        {
            target.localEulerAngles = lerpValue;
        }
        else
        {
            target.eulerAngles = lerpValue;
        }

        OnValueChange?.Invoke(lerpValue);
    }
}
