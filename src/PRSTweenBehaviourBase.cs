/*
 * Base for tween behaviours that return position, rotation and scale vectors for a time t, each
 * falling back to a given default; all three flags are true unless overridden.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;

public abstract class PRSTweenBehaviourBase : PlayableTweenBehaviourBase
{
    public virtual bool Position { get; } = true;
    public virtual bool Rotation { get; } = true;
    public virtual bool Scale { get; } = true;

    public abstract Vector3 GetPosition(float t, Vector3 defaultValue);
    public abstract Vector3 GetRotation(float t, Vector3 defaultValue);
    public abstract Vector3 GetScale(float t, Vector3 defaultValue);
}
