using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of scene objects keyed by their prefab's name. A pool is filled ahead of use; GetObject
/// hands out a stored object, or a new copy when the pool has run dry, and StoreObject puts an
/// object back into the pool it came from, inactive.
/// </summary>
public class PoolHandler : Singleton<PoolHandler>
{
    private class Pool
    {
        public GameObject prefab;
        public Transform parent;
        public readonly Stack<GameObject> stored = new Stack<GameObject>();
    }

    private readonly Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
    private readonly Dictionary<GameObject, string> origins = new Dictionary<GameObject, string>();

    public bool HasObjectPool(string poolName)
    {
        return pools.ContainsKey(poolName);
    }

    public bool HasObjectPool(GameObject prefab)
    {
        return HasObjectPool(prefab.name);
    }

    /// <summary>
    /// Creates the pool on first use and adds count new inactive copies under parent (under this
    /// object when parent is null).
    /// </summary>
    public void AddPoolAndInstantiate(GameObject prefab, int count, Transform parent = null)
    {
        if (!pools.TryGetValue(prefab.name, out var pool))
        {
            pool = new Pool { prefab = prefab, parent = parent != null ? parent : transform };
            pools.Add(prefab.name, pool);
        }

        for (int i = 0; i < count; i++)
        {
            pool.stored.Push(CreateCopy(pool, prefab.name));
        }
    }

    /// <summary>
    /// Returns an active object of the pool, or null when no pool has that name.
    /// </summary>
    public GameObject GetObject(string poolName)
    {
        if (!pools.TryGetValue(poolName, out var pool))
        {
            Debug.LogError($"PoolHandler: no pool named {poolName}");
            return null;
        }

        var instance = pool.stored.Count > 0 ? pool.stored.Pop() : CreateCopy(pool, poolName);
        instance.SetActive(true);
        return instance;
    }

    /// <summary>
    /// Objects that did not come from a pool are destroyed.
    /// </summary>
    public void StoreObject(GameObject instance)
    {
        if (!origins.TryGetValue(instance, out var poolName))
        {
            Destroy(instance);
            return;
        }

        var pool = pools[poolName];
        instance.SetActive(false);
        instance.transform.SetParent(pool.parent, false);
        pool.stored.Push(instance);
    }

    private GameObject CreateCopy(Pool pool, string poolName)
    {
        var instance = Instantiate(pool.prefab, pool.parent);
        instance.SetActive(false);
        origins.Add(instance, poolName);
        return instance;
    }
}
