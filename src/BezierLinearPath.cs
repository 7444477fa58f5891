/*
 * Piecewise-linear path through its nodes, with t spread evenly by node index rather than by
 * distance. When smoothness is positive, the nodes are first resampled along a single Bezier curve
 * of all of them.
 */
using UnityEngine;

public class BezierLinearPath : BezierPathBase
{
    private float smoothness;

    public float Smoothness
    {
        get
        {
            return smoothness;
        }
    }

    public BezierLinearPath(float smoothness = 0f) : base(1f, false)
    {
        this.smoothness = smoothness;
    }

    /// <summary>
    /// The base constructor already calls SetNodes before smoothness is assigned. This second call
    /// is the one that applies smoothing.
    /// </summary>
    public BezierLinearPath(System.Collections.Generic.List<Vector3> nodes, float smoothness = 0f) : base(nodes, 1f, false)
    {
        this.smoothness = smoothness;
        SetNodes(nodes);
    }

    public override void SetNodes(System.Collections.Generic.List<Vector3> nodes)
    {
        if (nodes.Count < 2)
        {
            Debug.LogError("É preciso passar ao menos 2 nodes para formar uma curva bezier through linear.");
            return;
        }

        if (smoothness > 0)
        {
            // For example, a smoothness of 0.5 passes 1.5, which MakeSmoothCurve rounds to 2, so 4
            // nodes become 8 samples.
            m_Nodes = MakeSmoothCurve(nodes, smoothness + 1);
        }
        else
        {
            m_Nodes = nodes;
        }
    }

    public override Vector3 GetPoint(float t)
    {
        Vector3 result = m_Nodes[0];
        // For example, with 5 nodes a t of 0.6 scales to 2.4, so the result lies 40% of the way
        // from node 2 to node 3.
        t = t * (m_Nodes.Count - 1);

        int index = Mathf.FloorToInt(t);

        // A negative t keeps the first node; a t of 1 or more yields the last node.
        if (index >= 0)
        {
            if (index + 1 < m_Nodes.Count)
            {
                float segmentFraction = t - index;
                result = Vector3.Lerp(m_Nodes[index], m_Nodes[index + 1], segmentFraction);
            }
            else if (index < m_Nodes.Count)
            {
                result = m_Nodes[index];
            }
            else
            {
                result = m_Nodes[m_Nodes.Count - 1];
            }
        }


        return result;
    }
}
