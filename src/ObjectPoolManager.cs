using System;
using System.Collections.Generic;
using com.telbeno.common.log;

/// <summary>
/// Manager that minimizes garbage collector calls for objects that are instantiated and discarded rapidly.
/// Instead of Instantiating / Destroying (which are very costly calls), use Spawn() and Despawn(),
/// and let the manager take care of the instance's creation and lifecycle.  
/// </summary>
public static class ObjectPoolManager<T> where T : IPoolableObject, new()
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(ObjectPoolManager<T>));

    /// <summary>
    /// One pool per T, shared statically. 50 is the starting capacity, not a limit.
    /// </summary>
    private static readonly Stack<T> cache
        = new Stack<T>(50);

    /// <summary>
    /// Counts only instances created by Spawn. Example: 5 created and 3 despawned gives
    /// countInactive 3 and countActive 2.
    /// </summary>
    public static int countAll
    { get; private set; }

    public static int countActive
    { get { return countAll - countInactive; } }

    public static int countInactive
    { get { return cache.Count; } }

    public static T Spawn(Action<T> onSpawn = null)
    {
        T instance;

        if (cache.Count == 0)
        {
            instance = new T();
            countAll++;
        }
        else
        {
            instance = cache.Pop();
        }

        // Despawn ignores instances without this flag.
        instance.isPooled = true;
        
        onSpawn?.Invoke(instance);

        return instance;
    }

    public static T Spawn()
    {
        return Spawn(null);
    }

    public static void Despawn(T instance)
    {
        Despawn(instance, null);
    }

    public static void Despawn(T instance, Action<T> onDespawn)
    {
        if (!instance.isPooled)
        {
            return;
        }

        // Linear search. It stops an instance from being pushed twice, which would hand it to two
        // later Spawn callers.
        if (cache.Count > 0 && cache.Contains(instance))
        {
            logger.PLAYER_WARNING(GameLogCategory.INFRA, "Trying to destroy object that is already released to pool.");
            return;
        }

        onDespawn?.Invoke(instance);

        // Cleared after onDespawn, so the callback still sees the references.
        instance.ClearReferences();
        cache.Push(instance);
    }
}
