using UnityEngine;

public class PivotFixer : MonoBehaviour
{
    [ContextMenu("Fix pivots")]
    public void FixPivots()
    {
        Vector3 center = transform.localPosition;
        // The offset is the local position expressed in world space: (2,0,0) with scale (3,1,1) adds
        // (2,0,0) to every child's world position.
        center = transform.parent != null ? transform.parent.TransformVector(center) : center;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).position += center;
        }
        transform.localPosition = Vector3.zero;
    }
}
