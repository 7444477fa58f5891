/*
 * Base for multi-segment paths. Each subclass's SetNodes fills the segment array, the total length
 * and the per-segment length ratios. GetPoint maps a path-wide t to one segment and a local t by
 * walking the cumulative ratios. GetPointAndRotation samples a second point just ahead to derive
 * an orientation. MakeSmoothCurve resamples the nodes along one Bezier curve built from all of
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BezierPathBase
{
    protected float m_Length;
    protected List<Vector3> m_Nodes;
    protected BezierBase[] m_Beziers;
    protected float m_Precision;
    protected bool m_ConstantInterpolation;
    protected float[] lengthRatio;

    public float Length => m_Length;
    public List<Vector3> Nodes => m_Nodes;
    public float Precision => m_Precision;
    public bool IsConstantInterpolation => m_ConstantInterpolation;

    public BezierPathBase(float precision, bool constantInterpolation)
    {
        m_Precision = precision;
        m_ConstantInterpolation = constantInterpolation;
    }

    public BezierPathBase(List<Vector3> nodes, float precision, bool constantInterpolation)
    {
        m_Precision = precision;
        m_ConstantInterpolation = constantInterpolation;

        // SetNodes is virtual and runs before any subclass constructor body, so fields that a
        // subclass sets in its constructor still hold their defaults during this call.
        SetNodes(nodes);
    }

    public abstract void SetNodes(List<Vector3> nodes);

    public virtual Vector3 GetPoint(float t)
    {
        float cumulativeLengthRatio = 0f;
        for (int i = 0; i < lengthRatio.Length; i++)
        {
            cumulativeLengthRatio += lengthRatio[i];
            if (cumulativeLengthRatio >= t)
            {
                // Example: with ratios 0.75 and 0.25 and t 0.9, the cumulative 0.75 is below t but
                // 1.0 is not, so u = (0.9 - 0.75) / 0.25 = 0.6 on segment 1.
                float u = (t - (cumulativeLengthRatio - lengthRatio[i])) / lengthRatio[i];
                if (!m_ConstantInterpolation)
                    return m_Beziers[i].GetPoint(u);
                else
                    return m_Beziers[i].GetPointConstant(u);
            }
        }
        // Reached only when t exceeds the summed ratios; it returns the end of the last segment.
        if (!m_ConstantInterpolation)
            return m_Beziers[lengthRatio.Length - 1].GetPoint(1.0f);
        else
            return m_Beziers[lengthRatio.Length - 1].GetPointConstant(1.0f);
    }
    public (Vector3 pos, Quaternion rot) GetPointAndRotation(float t, Vector3 up, float lookAhead = 0.001f)
    {
        Vector3 point = GetPoint(t);
        Quaternion rotation = Quaternion.identity;
        t += lookAhead;
        // Near the end, t plus lookAhead passes 1, and the rotation then stays identity.
        if (t <= 1)
        {
            Vector3 nextPoint = GetPoint(t);
            // This is the rotation that turns the given up vector onto the direction of travel
            // between the two samples.
            rotation = Quaternion.FromToRotation(up, nextPoint - point);
        }
        return (point, rotation);
    }

    protected virtual List<Vector3> MakeSmoothCurve(List<Vector3> nodes, float smoothness)
    {
        List<Vector3> result;

        List<Vector3> controlpoints;

        int verticeCurveCount = 0;
        int verticeTotalCount;
        if (smoothness < 1)
        {
            smoothness = 1;
        }

        verticeCurveCount = nodes.Count;
        // For example, 3 nodes with smoothness 2 give a verticeTotalCount of 5 and six samples at
        // t = 0, 0.2, …, 1.
        verticeTotalCount = (verticeCurveCount) * Mathf.RoundToInt(smoothness) - 1;
        result = new List<Vector3>(verticeTotalCount);

        float t = 0.0f;
        for (int i = 0; i < verticeTotalCount + 1; i++)
        {
            t = Mathf.InverseLerp(0.0f, verticeTotalCount, i);
            // A fresh copy is made for each sample because the de Casteljau loop below overwrites
            // entries in place; afterwards entry 0 holds the curve point at t.
            controlpoints = new List<Vector3>(nodes);

            for (int j = verticeCurveCount - 1; j > 0; j--)
            {
                for (int nodeIndex = 0; nodeIndex < j; nodeIndex++)
                {
                    controlpoints[nodeIndex] = (1 - t) * controlpoints[nodeIndex] + t * controlpoints[nodeIndex + 1];
                }

            }
            result.Add(controlpoints[0]);
        }

        return result;
    }
}
