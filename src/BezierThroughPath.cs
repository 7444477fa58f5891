using UnityEngine;

/// <summary>
/// Uma curva bezier que passa por todos os pontos (nodes) do path.
/// "smoothness" pode ser definido como o valor 1.0f/3.0f, para criar uma curva com mais precisão.
/// </summary>
public class BezierThroughPath : BezierPathBase
{
    /// <summary>
    /// DISTANCE_COUNT is never read. SUBLINE_COUNT sets how finely the arc-length table in SetNodes
    /// is sampled.
    /// </summary>
    private const int DISTANCE_COUNT = 3;
    private const int SUBLINE_COUNT = 10;

    private Vector3[] ptsAdj;
    private int nodesAdjLength = 0;
    private int numSections = 0;
    private int currPt = 0;
    private float smoothness;

    public int NodesAdjLength
    {
        get
        {
            return nodesAdjLength;
        }
    }

    public BezierThroughPath(float smoothness = 0.5f) : base(.1f, true)
    {
        this.smoothness = smoothness;
    }

    public BezierThroughPath(System.Collections.Generic.List<Vector3> nodes) : base(nodes, .1f, true)
    {
        SetNodes(nodes);
    }

    public BezierThroughPath(System.Collections.Generic.List<Vector3> nodes, bool constantInterpolation = true, float smoothness = .5f) : base(.1f, constantInterpolation)
    {
        this.smoothness = smoothness;
        SetNodes(nodes);
    }

    public override void SetNodes(System.Collections.Generic.List<Vector3> nodes)
    {
        // With fewer than 4 nodes the call only logs, and the previous nodes and lookup table stay
        // in place.
        if (nodes.Count < 4)
        {
            Debug.LogError("É preciso passar ao menos 4 nodes para formar uma curva ´bezier through´.");
            return;
        }

        m_Nodes = nodes;
        // Four nodes give one section. Each extra node adds one more.
        numSections = nodes.Count - 3;

        // Calcula o tamanho do segmento mínimo, usado no algoritmo que distribui os pontos com intervalos iguais entre si.
        float shortestLength = float.PositiveInfinity;
        Vector3 prevPt = m_Nodes[1];
        float length = 0f;

        for (int i = 1; i < m_Nodes.Count - 1; i++)
        {
            float diff = Vector3.Distance(m_Nodes[i], prevPt);

            if (diff < shortestLength)
            {
                shortestLength = diff;
            }

            length += diff;
            prevPt = m_Nodes[i];
        }

        // Without constant interpolation no lookup table is built, and GetPoint evaluates the
        // spline directly.
        if (!m_ConstantInterpolation)
        {
            return;
        }

        // Calcula o número de divisões do path, usado na criação de intervalos iguais entre os pontos da curva.
        shortestLength = length / (numSections * SUBLINE_COUNT);
        float closestPointDiff = shortestLength / SUBLINE_COUNT;
        int n = (int)Mathf.Ceil(length / closestPointDiff) * 3;

        if (n <= 1)
        {
            n = 2;
        }

        ptsAdj = new Vector3[n];

        // Calcula cada ponto do path usado para subdividir a curva.
        prevPt = GetPointRaw(0);
        int adjListIndex = 1;
        ptsAdj[0] = prevPt;

        m_Length = 0f;

        // i runs up to n, so t reaches exactly 1 and the final point is always kept by the t >= 1
        // branch.
        for (int i = 0; i < n + 1; i++)
        {
            float t = i / (float)n;
            Vector3 pt = GetPointRaw(t);
            float diff = (pt - prevPt).magnitude;

            // A sample is kept only once it is at least closestPointDiff from the last kept one.
            // This makes the kept points roughly evenly spaced along the arc.
            if (diff >= closestPointDiff || t >= 1)
            {
                ptsAdj[adjListIndex] = pt;
                m_Length += diff;
                prevPt = pt;
                adjListIndex++;
            }
        }

        // Only the first nodesAdjLength entries are filled. map interpolates across these alone.
        nodesAdjLength = adjListIndex;

    }

    /// <summary>
    /// u is mapped linearly across the evenly spaced table, which gives near-constant speed. With
    /// 11 entries, u = 0.25 gives position 2.5, halfway between entries 2 and 3.
    /// </summary>
    private Vector3 map(float u)
    {
        // Handled first so that u = 1 never indexes past the used entries.
        if (u >= 1)
        {
            return m_Nodes[m_Nodes.Count - 1];
        }

        float position = u * (nodesAdjLength - 1);
        int lowerIndex = (int)Mathf.Floor(position);
        int upperIndex = (int)Mathf.Ceil(position);

        if (lowerIndex < 0)
        {
            lowerIndex = 0;
        }

        Vector3 lowerPoint = ptsAdj[lowerIndex];
        Vector3 upperPoint = ptsAdj[upperIndex];

        float ratio = position - lowerIndex;

        return lowerPoint + ((upperPoint - lowerPoint) * ratio);
    }

    /// <summary>
    /// Raw point data (uniform t does not have uniform spacing).
    /// </summary>
    private Vector3 GetPointRaw(float t)
    {
        // With 5 nodes, t = 0.6 gives v = 2.4. That is the segment from node 2 to node 3 at u =
        // 0.4.
        if (t < 1)
        {
            float v = (Nodes.Count - 1) * t;
            int index = Mathf.FloorToInt(v);
            float u = v - Mathf.Floor(v);

            // Clamping repeats the end nodes, so the first and last segments still get four
            // control points.
            Vector3 p0 = GetItemClamped(Nodes, index - 1);
            Vector3 p1 = GetItemClamped(Nodes, index + 0);
            Vector3 p2 = GetItemClamped(Nodes, index + 1);
            Vector3 p3 = GetItemClamped(Nodes, index + 2);

            float sqru = u * u;
            float cubeu = sqru * u;
            float s = smoothness;

            // A smoothness of 0.5 gives the usual Catmull-Rom tangents. Smaller values give
            // tighter corners.
            Vector3 m0 = s * (p2 - p0);
            Vector3 m1 = s * (p3 - p1);

            // These are the Hermite basis functions. At u = 0 the result is p1 and at u = 1 it is
            // p2, so the curve passes through every node.
            float blend1 = (2 * cubeu) - (3 * sqru) + 1;
            float blend2 = (-2 * cubeu) + (3 * sqru);
            float blend3 = cubeu - (2 * sqru) + u;
            float blend4 = cubeu - sqru;

            Vector3 p = (blend1 * p1) + (blend2 * p2) + (blend3 * m0) + (blend4 * m1);

            return new Vector3(p.x, p.y, p.z);

        }

        return Nodes[Nodes.Count - 1];
    }

    public override Vector3 GetPoint(float t)
    {
        float val = Mathf.Clamp01(t);

        // The table only exists after SetNodes has succeeded with constant interpolation on.
        if (m_ConstantInterpolation)
        {
            return map(val);
        }

        return GetPointRaw(val);
    }

    /// <summary>
    /// Any index out of range returns the nearest end item.
    /// </summary>
    private Vector3 GetItemClamped(System.Collections.Generic.List<Vector3> points, int index)
    {
        if (index < 0)
        {
            return points[0];
        }
        else if (index >= points.Count)
        {
            return points[points.Count - 1];
        }
        else
        {
            return points[index];
        }
    }
}
