/*
 * Holds the settings for tweening a value from a start to an end: duration, speed, time type, loop
 * count and ping-pong, plus a cached magnitude equal to the distance from start to end. The
 * generic layer has the subclass recompute magnitude whenever Start or End is assigned. Each
 * concrete type for Vector3, Vector2, float and Color measures that distance in its own way.
 * Instances can be built with a constructor, or taken from ObjectPoolManager through Get and
 * handed back through Release.
 */
using UnityEngine;

/// <summary>
/// Settings shared by every value type; in the shown subclasses only CalculateMagnitude writes
/// magnitude, so it stays tied to Start and End.
/// </summary>
public abstract class AnimRoutineConfigBase : IPoolableObject
{
    /// <summary>
    /// Stays 0 until Start or End is first assigned, since only their setters run
    /// CalculateMagnitude.
    /// </summary>
    public float magnitude { get; protected set; }
    public EAnimTimeType type;
    public int loops;
    public bool pingPong;
    /// <summary>
    /// Constructors set both flags false; Get sets isPooled true and isReleased false.
    /// </summary>
    public bool isPooled { get; set; }
    public bool isReleased { get; set; }

    public float duration;

    public float speed;

    /// <summary>
    /// The defaults give a one-second, non-looping config that does not ping-pong, at speed 1.
    /// </summary>
    public AnimRoutineConfigBase(float duration = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1)
    {
        this.duration = duration;
        this.type = type;
        this.loops = loops;
        this.pingPong = pingPong;
        this.speed = speed;
        isPooled = false;
        isReleased = false;
    }

    public abstract void Release();
    public abstract void ClearReferences();
}

public abstract class AnimRoutineConfig<T> : AnimRoutineConfigBase
{
    private T start;
    private T end;

    /// <summary>
    /// Every assignment recalculates magnitude, so setting Start and then End computes it twice,
    /// and after only Start is set the magnitude is measured against the current End.
    /// </summary>
    public T Start
    {
        get => start;
        set
        {
            start = value;
            CalculateMagnitude();
        }
    }

    public T End
    {
        get => end;
        set
        {
            end = value;
            CalculateMagnitude();
        }
    }

    /// <summary>
    /// time is stored as duration; Start and End go through their properties so magnitude is
    /// current once construction ends, e.g. float 0 to 1 gives magnitude 1.
    /// </summary>
    public AnimRoutineConfig(T start, T end, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1) : base(time, type, loops, pingPong, speed) 
    {
        Start = start;
        End = end;
    }
    /// <summary>
    /// Leaves Start and End at default(T) without running CalculateMagnitude, so magnitude stays 0
    /// until one of them is assigned.
    /// </summary>
    public AnimRoutineConfig() : base(1f, EAnimTimeType.DURATION, 0, false, 1) { }

    protected abstract void CalculateMagnitude();
}

public class AnimRoutineConfigVector3 : AnimRoutineConfig<Vector3>
{
    public AnimRoutineConfigVector3(Vector3 start = default, Vector3 end = default, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1) : base(start, end, time, type, loops, pingPong, speed) { }
    public AnimRoutineConfigVector3() { }

    /// <summary>
    /// Straight-line distance: (0,0,0) to (3,4,0) gives 5.
    /// </summary>
    protected override void CalculateMagnitude()
    {
        magnitude = Vector3.Distance(Start, End);
    }

    /// <summary>
    /// Takes an instance through ObjectPoolManager and assigns every setting in the initializer, so
    /// values from an earlier use do not carry over; Start and End go through their setters, which
    /// refreshes magnitude.
    /// </summary>
    public static AnimRoutineConfigVector3 Get(Vector3 start = default, Vector3 end = default, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1f)
    {
        return ObjectPoolManager<AnimRoutineConfigVector3>.Spawn(instance =>
        {
            instance.Start = start;
            instance.End = end;
            instance.duration = time;
            instance.type = type;
            instance.loops = loops;
            instance.pingPong = pingPong;
            instance.isPooled = true;
            instance.isReleased = false;
            instance.speed = speed;
        });
    }

    /// <summary>
    /// Returns this instance to the same pool that Get draws from.
    /// </summary>
    public override void Release()
    {
        ObjectPoolManager<AnimRoutineConfigVector3>.Despawn(this);
    }

    /// <summary>
    /// This type holds no reference-type fields, so there is nothing to clear.
    /// </summary>
    public override void ClearReferences()
    {
    }
}
public class AnimRoutineConfigVector2 : AnimRoutineConfig<Vector2>
{
    public AnimRoutineConfigVector2(Vector2 start = default, Vector2 end = default, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1) : base(start, end, time, type, loops, pingPong, speed) { }
    public AnimRoutineConfigVector2() { }
    protected override void CalculateMagnitude()
    {
        // Straight-line distance: (1,1) to (4,5) gives 5.
        magnitude = Vector2.Distance(Start, End);
    }

    public static AnimRoutineConfigVector2 Get(Vector2 start = default, Vector2 end = default, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1f)
    {
        return ObjectPoolManager<AnimRoutineConfigVector2>.Spawn(instance =>
        {
            instance.Start = start;
            instance.End = end;
            instance.duration = time;
            instance.type = type;
            instance.loops = loops;
            instance.pingPong = pingPong;
            instance.isPooled = true;
            instance.isReleased = false;
            instance.speed = speed;

        });
    }
    public override void Release()
    {
        ObjectPoolManager<AnimRoutineConfigVector2>.Despawn(this);
    }

    public override void ClearReferences()
    {
    }
}
public class AnimRoutineConfigFloat : AnimRoutineConfig<float>
{
    /// <summary>
    /// Unlike the other value types, the defaults run from 0 to 1, which gives magnitude 1.
    /// </summary>
    public AnimRoutineConfigFloat(float start = 0, float end = 1, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1) : base(start, end, time, type, loops, pingPong, speed) { }
    public AnimRoutineConfigFloat() { }
    protected override void CalculateMagnitude()
    {
        // Absolute difference, so direction does not matter: 3 to 1 gives 2.
        magnitude = Mathf.Abs(Start - End);
    }

    public static AnimRoutineConfigFloat Get(float start = 0, float end = 1, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1f)
    {
        return ObjectPoolManager<AnimRoutineConfigFloat>.Spawn(instance =>
        {
            instance.Start = start;
            instance.End = end;
            instance.duration = time;
            instance.type = type;
            instance.loops = loops;
            instance.pingPong = pingPong;
            instance.isPooled = true;
            instance.isReleased = false;
            instance.speed = speed;
        });
    }

    public override void Release()
    {
        ObjectPoolManager<AnimRoutineConfigFloat>.Despawn(this);
    }

    public override void ClearReferences()
    {
    }
}
public class AnimRoutineConfigColor : AnimRoutineConfig<Color>
{
    public AnimRoutineConfigColor(Color start = default, Color end = default, float time = 1f, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1) : base(start, end, time, type, loops, pingPong, speed) { }

    public AnimRoutineConfigColor() { }

    public static AnimRoutineConfigColor Get(Color start = default, Color end = default, float time = 1, EAnimTimeType type = EAnimTimeType.DURATION, int loops = 0, bool pingPong = false, float speed = 1)
    {
        return ObjectPoolManager<AnimRoutineConfigColor>.Spawn(instance =>
        {
            instance.Start = start;
            instance.End = end;
            instance.duration = time;
            instance.type = type;
            instance.loops = loops;
            instance.pingPong = pingPong;
            instance.isPooled = true;
            instance.isReleased = false;
            instance.speed = speed;
        });
    }

    protected override void CalculateMagnitude()
    {
        // Distance between the two colors after ToVector, measured as four-component vectors.
        magnitude = Vector4.Distance(Start.ToVector(), End.ToVector());
    }

    public override void Release()
    {
        ObjectPoolManager<AnimRoutineConfigColor>.Despawn(this);
    }

    public override void ClearReferences()
    {
    }
}
