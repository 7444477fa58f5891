/*
 * Lerp base with typed start and end values, plus an event that subclasses raise with the
 * interpolated value.
 */
using UnityEngine;
using UnityEngine.Events;

public abstract class LerpStartEndBase<T> : LerpBase
{
    [SerializeField] public T start;
    [SerializeField] public T end;

    [SerializeField] protected UnityEvent<T> OnValueChange;
}
