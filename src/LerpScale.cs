/*
 * Sets a target's local scale by interpolating without clamping between two serialized vectors,
 * using this transform when no target is assigned.
 */
using UnityEngine;

public class LerpScale : LerpBase
{
    [SerializeField] private Vector3 startScale;
    [SerializeField] private Vector3 endScale;
    [SerializeField] private Transform target;


    public override void Initialize(bool update = true)
    {
        if (target == null)
        {
            target = transform;
        }

        base.Initialize(update);
    }

    protected override void OnLerp(float t)
    {
        if (target == null)
        {
            return;
        }

        target.localScale = Vector3.LerpUnclamped(startScale, endScale, t);
    }
}
