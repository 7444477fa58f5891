/*
 * Keeps an animated value together with its change between updates. Each subclass override first
 * lets the base store time, eased time and value. It then computes velocity as the difference from
 * the previous value and acceleration as the difference from the previous velocity. Subclasses
 * exist for float, Vector3, Vector2 and Color.
 */
using UnityEngine;

public abstract class AnimUpdateResult<T>
{
    public UpdateResult<T> result;
    protected T            lastValue;
    protected T            lastVelocity;

    public AnimUpdateResult(T startValue)
    {
        result.value = startValue;
        lastValue    = startValue;
    }

    /// <summary>
    /// Stores only the raw fields; subclasses add velocity and acceleration after calling this.
    /// </summary>
    public virtual void Update(T newValue, float time, float easeTime)
    {
        result.time     = time;
        result.easeTime = easeTime;
        result.value    = newValue;
    }
}

public class AnimUpdateFloatResult : AnimUpdateResult<float>
{
    public override void Update(float newValue, float time, float easeTime)
    {
        base.Update(newValue, time, easeTime);

        // This is a difference per call and is not divided by time: with a start value of 0 and
        // then updates of 2 and 5, the velocities are 2 and 3. lastValue must be read before it is
        // overwritten.
        result.velocity = (newValue - lastValue);
        lastValue       = newValue;

        // lastVelocity starts at zero, so the first acceleration equals the first velocity. In the
        // example above the accelerations are 2 and then 3 - 2 = 1.
        result.acceleration = (result.velocity - lastVelocity);
        lastVelocity        = result.velocity;
    }

    public AnimUpdateFloatResult(float startValue) : base(startValue)
    {
    }
}

public class AnimUpdateVector3Result : AnimUpdateResult<Vector3>
{
    public override void Update(Vector3 newValue, float time, float easeTime)
    {
        base.Update(newValue, time, easeTime);

        result.velocity = (newValue - lastValue);
        lastValue       = newValue;

        result.acceleration = (result.velocity - lastVelocity);
        lastVelocity        = result.velocity;
    }

    public AnimUpdateVector3Result(Vector3 startValue) : base(startValue)
    {
    }
}

public class AnimUpdateVector2Result : AnimUpdateResult<Vector2>
{
    public override void Update(Vector2 newValue, float time, float easeTime)
    {
        base.Update(newValue, time, easeTime);

        result.velocity = (newValue - lastValue);
        lastValue       = newValue;

        result.acceleration = (result.velocity - lastVelocity);
        lastVelocity        = result.velocity;
    }

    public AnimUpdateVector2Result(Vector2 startValue) : base(startValue)
    {
    }
}

public class AnimUpdateColorResult : AnimUpdateResult<Color>
{
    public override void Update(Color newValue, float time, float easeTime)
    {
        base.Update(newValue, time, easeTime);

        // Color subtraction works channel by channel, alpha included.
        result.velocity = (newValue - lastValue);
        lastValue       = newValue;

        result.acceleration = (result.velocity - lastVelocity);
        lastVelocity        = result.velocity;
    }

    public AnimUpdateColorResult(Color startValue) : base(startValue)
    {
    }
}
