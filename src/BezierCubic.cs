/*
 * One cubic Bezier segment from four control points, evaluated per axis as (1-t)^3 P0 + 3(1-t)^2 t
 * P1 + 3(1-t) t^2 P2 + t^3 P3.
 */
using UnityEngine;

public class BezierCubic : BezierBase
{
    public BezierCubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float precision = 0.05f)
        : base(precision, p0, p1, p2, p3)
    {
        // Must run after the base constructor stores the nodes, because it samples this formula to
        // build the arc-length table.
        Initialize();
    }

    protected override Vector3 GetBezierPointFromFormula(float t)
    {
        // Clamping keeps any t outside [0,1] at the end points, so no caller can extrapolate past
        // P0 or P3.
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        float oneMinusTPowTwo = Mathf.Pow(oneMinusT, 2);
        float oneMinusTPowThree = Mathf.Pow(oneMinusT, 3);
        float oneMinusTPowTwoTimesT = oneMinusTPowTwo * t;
        float tPowTwo = Mathf.Pow(t, 2);
        float tPowThree = Mathf.Pow(t, 3);
        float oneMinusTTimesTPowTwo = oneMinusT * tPowTwo;

        float x = oneMinusTPowThree * nodes[0].x
            + oneMinusTPowTwoTimesT * 3.0F * nodes[1].x
            + oneMinusTTimesTPowTwo * 3.0F * nodes[2].x
            + tPowThree * nodes[3].x;

        float y = oneMinusTPowThree * nodes[0].y
            + oneMinusTPowTwoTimesT * 3.0F * nodes[1].y
            + oneMinusTTimesTPowTwo * 3.0F * nodes[2].y
            + tPowThree * nodes[3].y;

        float z = oneMinusTPowThree * nodes[0].z
            + oneMinusTPowTwoTimesT * 3.0F * nodes[1].z
            + oneMinusTTimesTPowTwo * 3.0F * nodes[2].z
            + tPowThree * nodes[3].z;

        return new Vector3(x, y, z);
    }
}
