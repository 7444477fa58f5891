/*
 * Cubic path built from consecutive groups of four nodes, each group an independent segment.
 * Segments share no nodes, so a continuous path needs each segment's last node repeated as the
 * next segment's first.
 */
using UnityEngine;

public class BezierCubicPath : BezierPathBase
{
    /// <summary>
    /// This constructor leaves the nodes unset, so SetNodes must be called before any point query.
    /// </summary>
    public BezierCubicPath(float precision = 0.05f, bool constantInterpolation = true) : base(precision, constantInterpolation)
    {
    }

    public BezierCubicPath(System.Collections.Generic.List<Vector3> nodes, float precision = 0.05f, bool constantInterpolation = true) : base(nodes, precision, constantInterpolation)
    {

    }

    public override void SetNodes(System.Collections.Generic.List<Vector3> nodes)
    {
        if (nodes.Count < 4)
        {
            Debug.LogError("É preciso passar ao menos 4 nodes para formar uma curva bezier cúbica.");
        }

        if (nodes.Count % 4 != 0)
        {
            Debug.LogError("Para formar uma curva bezier cúbica é preciso passar nodes em grupos de 4.");
        }

        m_Nodes = nodes;

        int index = 0;
        int beziersLength = nodes.Count / 4;
        m_Beziers = new BezierCubic[beziersLength];
        lengthRatio = new float[beziersLength];

        m_Length = 0;

        for (int i = 0; i < m_Nodes.Count; i += 4)
        {
            m_Beziers[index] = new BezierCubic(m_Nodes[i], m_Nodes[i + 1], m_Nodes[i + 2], m_Nodes[i + 3], m_Precision);
            m_Length += m_Beziers[index].Length;
            index++;
        }

        for (int i = 0; i < m_Beziers.Length; i++)
        {
            // Each ratio is the segment's share of the total length, and the base GetPoint walks
            // these ratios to find the segment for a path-wide t. For example, lengths 3 and 1
            // give ratios 0.75 and 0.25.
            lengthRatio[i] = m_Beziers[i].Length / m_Length;
        }
    }
}
