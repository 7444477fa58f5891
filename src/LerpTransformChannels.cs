using UnityEngine;

/// <summary>
/// Blends chosen position, rotation and scale axes of a target between two reference transforms.
/// Axes that are not chosen keep the target's current values. start and end are read on every
/// update, so moving them changes the result. Position and rotation are read and written in world
/// space and scale in local space, and the target is then passed to OnValueChange.
/// </summary>
public sealed class LerpTransformChannels : LerpStartEndBase<Transform>
{
    /// <summary>
    /// Falls back to this transform in Initialize.
    /// </summary>
    [SerializeField] private Transform target;

    [SerializeField] private bool positionX;
    [SerializeField] private bool positionY;
    [SerializeField] private bool positionZ;

    [SerializeField] private bool rotationX;
    [SerializeField] private bool rotationY;
    [SerializeField] private bool rotationZ;

    [SerializeField] private bool scaleX;
    [SerializeField] private bool scaleY;
    [SerializeField] private bool scaleZ;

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
        // If either reference transform is missing, nothing changes.
        if (start == null || end == null)
        {
            return;
        }

        Vector3 targetPosition, targetEulerAngle, targetScale;
        // Every axis is assigned below, either blended or copied from the target, so these zero
        // defaults never reach the target.
        targetPosition = new Vector3();
        targetEulerAngle = new Vector3();
        targetScale = new Vector3();

        if (positionX)
        {
            targetPosition.x = Mathf.LerpUnclamped(start.position.x, end.position.x, t);
        }
        else
        {
            targetPosition.x = target.position.x;
        }

        if (positionY)
        {
            targetPosition.y = Mathf.LerpUnclamped(start.position.y, end.position.y, t);
        }
        else
        {
            targetPosition.y = target.position.y;
        }

        if (positionZ)
        {
            targetPosition.z = Mathf.LerpUnclamped(start.position.z, end.position.z, t);
        }
        else
        {
            targetPosition.z = target.position.z;
        }

        if (rotationX)
        {
            // Angles are lerped numerically: 350 to 10 at t 0.5 gives 180.
            targetEulerAngle.x = Mathf.LerpUnclamped(start.eulerAngles.x, end.eulerAngles.x, t);
        }
        else
        {
            targetEulerAngle.x = target.eulerAngles.x;
        }

        if (rotationY)
        {
            targetEulerAngle.y = Mathf.LerpUnclamped(start.eulerAngles.y, end.eulerAngles.y, t);
        }
        else
        {
            targetEulerAngle.y = target.eulerAngles.y;
        }

        if (rotationZ)
        {
            targetEulerAngle.z = Mathf.LerpUnclamped(start.eulerAngles.z, end.eulerAngles.z, t);
        }
        else
        {
            targetEulerAngle.z = target.eulerAngles.z;
        }

        if (scaleX)
        {
            targetScale.x = Mathf.LerpUnclamped(start.localScale.x, end.localScale.x, t);
        }
        else
        {
            // Unselected scale axes keep the target's local scale rather than a world value.
            targetScale.x = target.localScale.x;
        }

        if (scaleY)
        {
            targetScale.y = Mathf.LerpUnclamped(start.localScale.y, end.localScale.y, t);
        }
        else
        {
            targetScale.y = target.localScale.y;
        }

        if (scaleZ)
        {
            targetScale.z = Mathf.LerpUnclamped(start.localScale.z, end.localScale.z, t);
        }
        else
        {
            targetScale.z = target.localScale.z;
        }

        // Position and rotation are set together in world space, then the local scale is set.
        target.SetPositionAndRotation(targetPosition, Quaternion.Euler(targetEulerAngle));
        target.localScale = targetScale;

        OnValueChange?.Invoke(target);
    }
}
