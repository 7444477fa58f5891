/*
 * Quadratic path built from consecutive groups of three nodes, each group its own segment. Each
 * segment's share of the total length is stored so the base GetPoint can pick a segment for a
 * path-wide t.
 */
using UnityEngine;

public class BezierQuadraticPath : BezierPathBase
{
    /// <summary>
    /// Leaves the nodes unset, so SetNodes must be called before querying points.
    /// </summary>
    public BezierQuadraticPath(float precision = 0.05f, bool constantInterpolation = true) : base(precision, constantInterpolation)
    {
    }

    public BezierQuadraticPath(System.Collections.Generic.List<Vector3> nodes, float precision = 0.05f, bool constantInterpolation = true) : base(nodes, precision, constantInterpolation)
    {

    }

    public override void SetNodes(System.Collections.Generic.List<Vector3> nodes)
    {
        if (nodes.Count < 3)
        {
            Debug.LogError("É preciso passar ao menos 3 nodes para formar uma curva bezier quadrática.");
        }

        if (nodes.Count % 3 != 0)
        {
            Debug.LogError("Para formar uma curva bezier quadrática é preciso passar nodes em grupos de 3.");
        }

        m_Nodes = nodes;

        int index = 0;
        int beziersLength = nodes.Count / 3;
        m_Beziers = new BezierQuadratic[beziersLength];
        lengthRatio = new float[beziersLength];

        m_Length = 0;

        for (int i = 0; i < m_Nodes.Count; i += 3)
        {
            // Each segment reads only its own three nodes, so neighbouring segments join only if
            // the caller repeats an end node as the next start.
            m_Beziers[index] = new BezierQuadratic(m_Nodes[i], m_Nodes[i + 1], m_Nodes[i + 2], m_Precision);
            m_Length += m_Beziers[index].Length;
            index++;
        }

        for (int i = 0; i < m_Beziers.Length; i++)
        {
            lengthRatio[i] = m_Beziers[i].Length / m_Length;
        }
    }
}
