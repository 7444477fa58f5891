using System;
using UnityEngine;

/// <summary>
/// A position tween. In Transform mode the ends are the local positions of two mark transforms
/// (their anchoredPosition3D when rectTransform is set), read each frame so the marks may move;
/// in the other modes they are the from and to values.
/// </summary>
[Serializable]
public class TransformPositionTweenParameter : Vector3TweenParameter
{
    public ETweenMode mode = ETweenMode.Value;
    public Transform fromTransform;
    public Transform toTransform;

    /// <summary>
    /// Set by the clip behaviour: whether the tweened object is a RectTransform.
    /// </summary>
    [HideInInspector] public bool rectTransform;

    protected override Vector3 GetFrom() => ReadMark(fromTransform, from);
    protected override Vector3 GetTo() => ReadMark(toTransform, to);

    private Vector3 ReadMark(Transform mark, Vector3 value)
    {
        if (mode != ETweenMode.Transform || mark == null) return value;
        if (rectTransform && mark is RectTransform rect) return rect.anchoredPosition3D;
        return mark.localPosition;
    }
}
