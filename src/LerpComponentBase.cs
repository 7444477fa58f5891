/*
 * Lerp base that holds a component of type T, taken from the same GameObject when unset before
 * initializing.
 */
using UnityEngine;

public abstract class LerpComponentBase<T> : LerpBase
{
    [SerializeField] protected T component;

    public override void Initialize(bool update = true)
    {
        if (component == null)
        {
            component = GetComponent<T>();
        }

        base.Initialize(update);
    }
}
