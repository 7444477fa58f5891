/*
 * Abstract holder that pairs a path, a target transform and a time value; subclasses override Time
 * so that writing it moves the target.
 */
using UnityEngine;

public abstract class BezierAnimator
{
    protected float time;
    protected BezierPathBase bezierPath;
    protected Transform targetObject;

    public BezierPathBase BezierPath
    {
        get
        {
            return bezierPath;
        }
    }

    public virtual float Time
    {
        get
        {
            return time;
        }

        set
        {
            time = value;
        }
    }
}
