/*
 * Animates a transform through a list of keyframes that each hold a position, rotation and scale.
 * The keyframe base picks two neighbours from t, LerpBetween blends them, and SetValue writes the
 * result to the target in local or world space as configured. Initialize seeds the list with the
 * target's current state when the list is empty.
 */
using System;
using UnityEngine;

public sealed class LerpTransform : LerpBetweenValues<LerpTransform.TransformData>
{
    [Serializable]
    public class TransformData
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale = Vector3.one;

        public TransformData(Transform from, bool localPos = true, bool localRot = true)
        {
            position = localPos ? from.localPosition : from.position;
            rotation = localRot ? from.localEulerAngles : from.eulerAngles;
            // Scale is always local, whatever localPos says.
            scale = from.localScale;
        }

        public TransformData(TransformData from)
        {
            position = from.position;
            rotation = from.rotation;
            scale = from.scale;
        }

        public TransformData()
        {
        }

        public void ApplyValues(Transform target, bool localPos = true, bool localRot = true)
        {
            if (localPos)
            {
                target.localPosition = position;
            }
            else
            {
                target.position = position;
            }

            if (localRot)
            {
                target.localEulerAngles = rotation;
            }
            else
            {
                target.eulerAngles = rotation;
            }

            target.localScale = scale;
        }
    }

    public Transform target;
    public bool localPosition = true;
    public bool localRotation = true;

    /// <summary>
    /// Reused for every blend, so the value LerpBetween returns is overwritten on the next call;
    /// SetValue applies it right away.
    /// </summary>
    private TransformData result = new TransformData();

    public override void Initialize(bool update = true)
    {
        if (target == null)
        {
            target = transform;
        }

        if (data.Count == 0)
        {
            // A single entry makes OnLerp do nothing until a second keyframe is added.
            data.Add(new TransformData(target, localPosition, localRotation));
        }

        base.Initialize(update);
    }

    protected override TransformData LerpBetween(TransformData a, TransformData b, float factor)
    {
        result.position = Vector3.Lerp(a.position, b.position, factor);
        // Rotation is blended per Euler component, like position and scale.
        result.rotation = Vector3.Lerp(a.rotation, b.rotation, factor);
        result.scale = Vector3.Lerp(a.scale, b.scale, factor);
        return result;
    }

    protected override void SetValue(TransformData value)
    {
        value.ApplyValues(target, localPosition, localRotation);
    }
}
