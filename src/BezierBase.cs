/*
 * Shared core for single Bezier segments. Subclasses supply the point formula and call Initialize,
 * which samples the curve into a cumulative arc-length table. GetPoint evaluates the raw
 * parameter. GetPointConstant first remaps it through that table so equal steps in t cover roughly
 * equal distances.
 */
using UnityEngine;

public abstract class BezierBase
{
    protected float length;
    protected float stepCount;
    protected float[] arcLengths;

    protected bool constantInterpolation;
    protected float precision;
    protected Vector3[] nodes;

    public float Length => length;
    public bool ConstantInterpolation => constantInterpolation;

    public BezierBase(float precision = 0.05f, params Vector3[] nodes)
    {
        this.precision = precision;
        this.nodes = nodes;
    }

    protected void Initialize()
    {
        // A precision of 0.05 gives a stepCount of 20 and 21 table entries; arcLengths[i] is the
        // polyline length up to t = i*precision.
        stepCount = 1f / precision;
        arcLengths = new float[(int)stepCount + 1];
        arcLengths[0] = 0f;

        Vector3 ptPrev = nodes[0];
        float cumulativeLength = 0.0f;
        for (int i = 1 ; i <= stepCount ; i++) 
        {
            var ratio = i * precision;
            Vector3 p = GetBezierPointFromFormula( ratio );
            cumulativeLength += (ptPrev - p).magnitude;
            arcLengths[i] = cumulativeLength;
            ptPrev = p;
        }
        length = cumulativeLength;
    }

    protected abstract Vector3 GetBezierPointFromFormula(float t);

    public Vector3 GetPointConstant(float t)
    {
        return GetBezierPointFromFormula(map(t));
    }

    public Vector3 GetPoint(float t)
    {
        return GetBezierPointFromFormula(t);
    }

    /// <summary>
    /// Binary-searches for the first table entry not below the target length and steps back one if
    /// it overshoots. It then interpolates within that sample interval and divides by stepCount to
    /// get t. Example: stepCount 2, table [0,3,4], u 0.5 gives a target of 2; the search ends at
    /// index 0 and returns (0 + 2/3)/2 ≈ 0.333.
    /// </summary>
    private float map (float u) 
    {
        float targetLength = u * arcLengths[(int)stepCount];
        int low = 0, high = (int)stepCount, index = 0;
        
        while (low < high)
        {
            index = low + (int)((high - low) / 2.0f);
            if (arcLengths[index] < targetLength)
            {
                low = index + 1;
            }
            else
            {
                high = index;
            }
        } 
        if (arcLengths[index] > targetLength)
        {
            index--;
        }
        if (index < 0)
            index = 0;

        return (index + (targetLength - arcLengths[index]) / (arcLengths[index + 1] - arcLengths[index])) / stepCount;
    }
}
