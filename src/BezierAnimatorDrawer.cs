/*
 * Debug gizmo renderer for registered animators. A lazily created singleton component keeps a
 * static list of paths, and OnDrawGizmos draws each one as a sampled polyline plus a sphere per
 * node. Every point goes through CorrectedVector, which flips y around 768 and sets z to the
 * camera's focal length. The camera is taken from Camera.main at Start if none was assigned, and
 * CorrectedVector needs it before anything is drawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierAnimatorDrawer : MonoBehaviour
{
    private class BezierDrawerParameters
    {
        public BezierAnimator bezierAnimator;
        public readonly int lines;
        public Vector3 lastPoint;

        public List<Vector3> nodes => bezierAnimator.BezierPath.Nodes;

        public BezierDrawerParameters(BezierAnimator bezierAnimator)
        {
            this.bezierAnimator = bezierAnimator;

            lines = bezierAnimator.BezierPath.Nodes.Count * 20;
            lastPoint = bezierAnimator.BezierPath.GetPoint(0);
        }

        public Vector3 GetPoint(float t)
        {
            return bezierAnimator.BezierPath.GetPoint(t);
        }
    }

    private static BezierAnimatorDrawer _instance;
    public static BezierAnimatorDrawer Instance
    {
        get
        {
            // Unity's overloaded == treats a destroyed component as null, so a fresh GameObject is
            // created once the previous one is gone.
            if (_instance == null)
                _instance = new GameObject("BezierAnimatorDrawer - FOR DEBUGGING PROPOSE ONLY") { isStatic = true }.AddComponent<BezierAnimatorDrawer>();
            return _instance;
        }
    }

    [HideInInspector]
    public static Camera camera;

    /// <summary>
    /// Static, so registrations are shared by all instances and remain until OnDestroy or
    /// ClearDrawing empties the list.
    /// </summary>
    static List<BezierDrawerParameters> bezierDrawerParametersList = new List<BezierDrawerParameters>();

    void Start()
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
    }

    void OnDrawGizmos()
    {
        Color oldColor = Gizmos.color;
        for (int i = 0; i < bezierDrawerParametersList.Count; i++)
        {
            BezierDrawerParameters bezierDrawerParameters = bezierDrawerParametersList[i];
            // A null entry ends the whole drawing pass, so paths after it are not drawn either.
            if (bezierDrawerParameters == null)
                return;

            Gizmos.color = Color.green;
            Vector3 previous = CorrectedVector(bezierDrawerParameters.nodes[0]);
            // The step is 1/(nodes*10), with the product computed as an int. For example, 4 nodes
            // give a step of 0.025 and about 40 segments, and sampling stops just before t reaches
            // 1.
            float step = (1f / (bezierDrawerParameters.nodes.Count * 10));
            float progress = 0;
            while (progress < 1)
            {
                float t = progress / 1;
                var point = CorrectedVector(bezierDrawerParameters.GetPoint(t));
                Gizmos.DrawLine(previous, point);
                previous = point;
                progress += step;
            }

            Gizmos.color = Color.blue;
            // The first node is drawn blue, middle nodes green and the last red. Each colour
            // carries forward to later nodes until changed, and a lone node is drawn red.
            for (int j = 0; j < bezierDrawerParameters.nodes.Count; j++)
            {
                if (j > 0 && j < bezierDrawerParameters.nodes.Count - 1)
                {
                    Gizmos.color = Color.green;
                }
                if (j == bezierDrawerParameters.nodes.Count - 1)
                {
                    Gizmos.color = Color.red;
                }
                Gizmos.DrawSphere(CorrectedVector(bezierDrawerParameters.nodes[j]), 1);
            }
        }
        Gizmos.color = oldColor;
    }

    private Vector3 CorrectedVector(Vector3 value)
    {
        // For example, (10, 100, 5) becomes (10, 668, camera.focalLength).
        value.Set(value.x, -value.y + 768, camera.focalLength);

        return value;
    }

    void OnDestroy()
    {
        bezierDrawerParametersList.Clear();
    }

    public void AddBezierAnimator(BezierAnimator bezierAnimator)
    {
        bezierDrawerParametersList.Add(new BezierDrawerParameters(bezierAnimator));
    }

    public void RemoveBezierAnimator(BezierAnimator bezierAnimator)
    {
    }

    public void ClearDrawing()
    {
        bezierDrawerParametersList.Clear();
    }
}
