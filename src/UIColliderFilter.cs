/*
 * Limits UI raycast hits to points that fall inside both the RectTransform and the attached 2D
 * collider, so shapes that are not rectangles respond only within their outline.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D), typeof(RectTransform))]
public class UIColliderFilter : MonoBehaviour, ICanvasRaycastFilter
{
    Collider2D myCollider;
    RectTransform rectTransform;

    /// <summary>
    /// The components are cached here, so the filter must not be queried before Awake runs.
    /// </summary>
    void Awake()
    {
        myCollider = GetComponent<Collider2D>();
        rectTransform = GetComponent<RectTransform>();
    }

    public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
    {
        // A screen point that cannot be projected onto the rect's plane fails at once; otherwise
        // the x and y of the world point are tested against the collider.
        bool pointInRectangle = RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, screenPos, eventCamera, out Vector3 worldPoint);
        if (pointInRectangle)
            pointInRectangle = myCollider.OverlapPoint(worldPoint);

        return pointInRectangle;
    }

}
