/*
 * Slides one page of a paginated help section sideways: it starts at its index times the spacing,
 * and each swipe moves a stored target by one spacing and eases towards it.
 */
using UnityEngine;

public class Help_ContentPage : MonoBehaviour
{
    // Dynamic Values
    private Vector2 currentTargetPos = new Vector2();

    private float startPosX = 0;

    private float spaceBetweenBlocks = 0;

    private float speedOfSwipe = 0;

    // Component References
    private RectTransform Rect => transform as RectTransform;


    public void Constructor(int blockIndex, float spaceBetweenBlocks, float speedOfSwipe)
    {
        this.spaceBetweenBlocks = spaceBetweenBlocks;
        this.speedOfSwipe = speedOfSwipe;

        gameObject.SetActive(true);

        // With spacing 800, index 2 starts at x 1600, beside index 1 at x 800.
        startPosX = spaceBetweenBlocks * blockIndex;
        Rect.anchoredPosition =
            new Vector2(startPosX, Rect.anchoredPosition.y);
        currentTargetPos = Rect.anchoredPosition;
    }

    public void SwipeSideways(Vector2 dir)
    {
        StopAllCoroutines();

        // Easing starts from the previous target, not the live position, so an interrupted swipe
        // jumps to where the last one would have ended.
        Vector2 start = currentTargetPos;
        currentTargetPos +=
            Vector2.right * spaceBetweenBlocks * dir.x;

        StartCoroutine(CoroutineUtility.CurveRoutine(1f / speedOfSwipe, AnimationCurves.EaseIn, (t, v) =>
        {
            Rect.anchoredPosition = Vector2.Lerp(start, currentTargetPos, v);
        }));
    }
    public void ForceIntoAnchorPosition()
    {
        Rect.anchoredPosition = currentTargetPos;
    }

    public void ResetPosition()
    {
        Rect.anchoredPosition =
            new Vector2(startPosX, Rect.anchoredPosition.y);
        currentTargetPos = Rect.anchoredPosition;
    }
}
