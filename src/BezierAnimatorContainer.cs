/*
 * Moves a Transform along a Bezier path. The constructor picks a path class from the node count
 * and the requested type. Each write to Time then places the target at that path parameter. Only
 * writing Time moves the object, so nothing changes until it is set.
 */
using UnityEngine;

public sealed class BezierAnimatorContainer : BezierAnimator
{
    public Vector3 upOrientation = Vector3.up;

    private bool orientToPathDirection;
    private Vector3 pos;
    private Quaternion rot;

    public override float Time
    {
        get
        {
            return time;
        }
        set
        {
            time = value;
            // With orientation on, the rotation comes from a look-ahead point on the path.
            // Otherwise the target keeps its current rotation and only its position changes.
            if (orientToPathDirection)
            {
                (pos, rot) = bezierPath.GetPointAndRotation(time, upOrientation);
            }
            else
            {
                pos = bezierPath.GetPoint(time);
                rot = targetObject.rotation;
            }
            targetObject.SetPositionAndRotation(pos, rot);
        }
    }

    public BezierAnimatorContainer(Transform target, EJazzBezierType bezierType, System.Collections.Generic.List<Vector3> nodes, bool includeActualPosition = false, bool orientToPathDirection = false, bool useConstantInterpolation = false, float smoothness = 0.5f, float precision = 0.01f)
    {
        this.orientToPathDirection = orientToPathDirection;
        targetObject = target;

        if (includeActualPosition)
        {
            // The insert changes the caller's list, making the target's current position the first
            // node so the path starts where the object is. Cubic and Quadratic types ignore this
            // flag.
            if (bezierType == EJazzBezierType.Through || bezierType == EJazzBezierType.Linear)
            {
                nodes.Insert(0, target.position);
            }
        }

        // Two nodes always give a linear path, whatever type was requested.
        if (nodes.Count == 2)
        {
            bezierPath = new BezierLinearPath(nodes, smoothness);
        }
        else if (bezierType != EJazzBezierType.Linear && nodes.Count == 3)
        {
            // Three nodes with any non-linear type give one quadratic segment. It uses a fixed
            // precision of 0.05 and the class's default interpolation, not the precision and
            // useConstantInterpolation arguments.
            bezierPath = new BezierQuadraticPath(nodes, 0.05f);
        }
        else
        {
            // If bezierType matches none of these cases, bezierPath stays null.
            switch (bezierType)
            {
                case EJazzBezierType.Linear:
                    bezierPath = new BezierLinearPath(nodes);
                    break;
                case EJazzBezierType.Cubic:
                    bezierPath = new BezierCubicPath(nodes, precision, useConstantInterpolation);
                    break;
                case EJazzBezierType.Quadratic:
                    bezierPath = new BezierQuadraticPath(nodes, precision, useConstantInterpolation);
                    break;
                case EJazzBezierType.Through:
                    bezierPath = new BezierThroughPath(nodes, useConstantInterpolation, smoothness);
                    break;
            }
        }
    }
}
