/*
 * Base for tween behaviours that return a value of type T for a time t.
 */
using NaughtyAttributes;
using UnityEngine;

public abstract class PlayableStartEndTweenBehaviour<T> : PlayableTweenBehaviourBase
{
    public abstract T GetStartEndValue(float t);
}
