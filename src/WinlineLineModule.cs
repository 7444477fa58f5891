/*
 * Draws a win line as a UI rectangle stretched from the first to the last slot of a win. Animate
 * rotates and places the object at the first slot and works out the length. A coroutine then fades
 * the line in while growing its width along a curve. Interrupt stops everything and fades the
 * group out over 0.35 seconds.
 */
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;

public class WinlineLineModule : WinlineModuleBase
{
    [SerializeField] private RectTransform rect;
    [SerializeField] private CanvasGroup group;

    [SerializeField] private float startDelay;

    [Header("Motion")]
    [SerializeField] private float motionDuration;
    [SerializeField] private AnimationCurve motionCurve;

    [Header("Fade")]
    [SerializeField] private float alphaDuration;
    [SerializeField] private AnimationCurve alphaCurve;

    private IEnumerator AnimateLine(float width)
    {

        yield return YieldInstructionUtility.RequestWaitForSeconds(startDelay);

        // The fade is started without waiting, so it runs alongside the width growth.
        StartCoroutine(CoroutineUtility.CurveRoutine(alphaDuration, alphaCurve, (t, v) => group.alpha = v));

        float startWidth = 0;
        bool changedPivot = false;
        rect.pivot = new Vector2(0f, 0.5f);
        rect.localPosition = Vector3.zero;
        yield return StartCoroutine(CoroutineUtility.CurveRoutine(motionDuration, motionCurve, (t, v) =>
        {
            rect.sizeDelta = new Vector2(Mathf.Lerp(startWidth, width, v), rect.sizeDelta.y);
            if (!changedPivot && t > .5f)
            {
                rect.pivot = new Vector2(1f, 0.5f);
                // Halfway through, the pivot moves to the right end and the rect shifts by its
                // scaled width to stay in place. Later width changes then move the left end, so a
                // curve that falls back to 0 shrinks the line toward the last slot.
                rect.localPosition = new Vector2(rect.sizeDelta.x * rect.localScale.x, rect.localPosition.y);
                changedPivot = true;
            }
        }));
    }

    public override void Animate(GridSlot[] slots, WinlineData winline)
    {
        // Needs at least one slot; a single slot gives a zero width.
        var firstPos = slots[0].transform.position;
        var lastPos = slots[slots.Length - 1].transform.position;

        //rotate start and end
        var angle = -Vector2.SignedAngle(Vector2.right, (lastPos - firstPos).normalized);
        transform.localEulerAngles = new Vector3(0f, 0f, angle * -1f);
        transform.position = firstPos;

        // Dividing by the rect's x scale turns world distance into rect units, e.g. 3 world units
        // at scale 0.01 gives a width of 300.
        var width = Vector3.Distance(firstPos, lastPos) / rect.localScale.x;

        StartCoroutine(AnimateLine(width));
    }

    public override void Interrupt()
    {
        StopAllCoroutines();
        float startAlpha = group.alpha;
        StartCoroutine(CoroutineUtility.CurveRoutine(0.35f, (float t, float v) =>
        {
            group.alpha = Mathf.Lerp(startAlpha, 0f, v);
        }));
    }
}
