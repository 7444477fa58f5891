/*
 * One quadratic Bezier segment, evaluated per axis as (1-t)^2 P0 + 2(1-t)t P1 + t^2 P2 with t
 * clamped to [0,1]. The constructor builds the arc-length table right after the three points are
 * stored.
 */
using UnityEngine;

public class BezierQuadratic : BezierBase
{
    public BezierQuadratic(Vector3 p0, Vector3 p1, Vector3 p2, float precision = 0.05f)
        : base(precision, p0, p1, p2)
    {
        Initialize();
    }

    protected override Vector3 GetBezierPointFromFormula(float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusTPowTwo = Mathf.Pow(1 - t, 2);
        // For example, t = 0.5 gives weights of 0.25, 0.5 and 0.25.
        float oneMinusTTwoT = (1 - t) * 2 * t;
        float tPowTwo = Mathf.Pow(t, 2);

        float x = oneMinusTPowTwo * nodes[0].x + oneMinusTTwoT * nodes[1].x + tPowTwo * nodes[2].x;
        float y = oneMinusTPowTwo * nodes[0].y + oneMinusTTwoT * nodes[1].y + tPowTwo * nodes[2].y;
        float z = oneMinusTPowTwo * nodes[0].z + oneMinusTTwoT * nodes[1].z + tPowTwo * nodes[2].z;

        return new Vector3(x, y, z);
    }
}
