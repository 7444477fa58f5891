using System;
using UnityEngine;

/// <summary>
/// One live instance of T: set in Awake, found among the live objects when asked for before that,
/// and cleared when it is destroyed. A subclass may keep its object across scene loads
/// (dontDestroyOnLoad) and destroy any later copy (destroyNewInstances). OnWillDestroy tells
/// listeners that this object is being destroyed.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    public static U InstanceAs<U>() where U : T
    {
        return Instance as U;
    }

    /// <summary>
    /// Calls action with the live instance, or orElse when there is none.
    /// </summary>
    public static void IfInstanceNotNull(Action<T> action, Action orElse = null)
    {
        T current = Instance;
        if (current != null)
        {
            action?.Invoke(current);
        }
        else
        {
            orElse?.Invoke();
        }
    }

    public event Action<T> OnWillDestroy;

    protected virtual bool dontDestroyOnLoad => false;

    protected virtual bool destroyNewInstances => false;

    protected virtual void Awake()
    {
        if (instance != null && instance != this && destroyNewInstances)
        {
            Destroy(gameObject);
            return;
        }

        instance = (T)this;
        if (dontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    protected virtual void OnDestroy()
    {
        OnWillDestroy?.Invoke((T)this);
        if (instance == this)
        {
            instance = null;
        }
    }
}
