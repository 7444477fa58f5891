using UnityEngine;

public class PivotFixer : MonoBehaviour
{
    [ContextMenu("Fix pivots")]
    public void FixPivots()
    {
        Vector3 center = transform.localPosition;
        Vector3 ls = transform.localScale;
        // The offset is the local position scaled per axis: (2,0,0) with scale (3,1,1) adds
        // (6,0,0) to every child's world position.
        center = new Vector3(center.x * ls.x, center.y * ls.y, center.z * ls.z);
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).position += center;
        }
        transform.localPosition = Vector3.zero;
    }
}
