using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of GameObjects keyed by their prefab's name. AddPoolAndInstantiate makes a pool and
/// fills it with inactive instances; GetObject takes one out (making a new one when the pool is
/// empty) and StoreObject puts it back, inactive, under the pool's parent.
/// </summary>
public class PoolHandler : Singleton<PoolHandler>
{
    class ObjectPool
    {
        public GameObject prefab;
        public Transform parent;
        public readonly Stack<GameObject> stored = new Stack<GameObject>();
    }

    readonly Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();
    readonly Dictionary<GameObject, ObjectPool> poolOfInstance = new Dictionary<GameObject, ObjectPool>();

    public bool HasObjectPool(GameObject prefab)
    {
        return prefab != null && pools.ContainsKey(prefab.name);
    }

    /// <summary>
    /// Adds count instances to the prefab's pool, making the pool on first use. Instances wait
    /// under parent, or under this object when no parent is given.
    /// </summary>
    public void AddPoolAndInstantiate(GameObject prefab, int count, Transform parent = null)
    {
        if (!pools.TryGetValue(prefab.name, out ObjectPool pool))
        {
            pool = new ObjectPool { prefab = prefab, parent = parent != null ? parent : transform };
            pools.Add(prefab.name, pool);
        }

        for (int i = 0; i < count; i++)
        {
            StoreObject(CreateInstance(pool));
        }
    }

    /// <summary>
    /// An active instance from the pool named after the prefab; null when no such pool exists.
    /// </summary>
    public GameObject GetObject(string prefabName)
    {
        if (!pools.TryGetValue(prefabName, out ObjectPool pool))
        {
            Debug.LogError($"PoolHandler: no pool for {prefabName}");
            return null;
        }

        GameObject instance = null;
        while (instance == null && pool.stored.Count > 0)
        {
            instance = pool.stored.Pop();
        }
        if (instance == null)
        {
            instance = CreateInstance(pool);
        }

        instance.SetActive(true);
        return instance;
    }

    public GameObject GetObject(string prefabName, Vector3 position)
    {
        GameObject instance = GetObject(prefabName);
        if (instance != null)
        {
            instance.transform.position = position;
        }
        return instance;
    }

    /// <summary>
    /// Returns an instance to its pool; an object no pool made is destroyed.
    /// </summary>
    public void StoreObject(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }
        if (!poolOfInstance.TryGetValue(instance, out ObjectPool pool))
        {
            Destroy(instance);
            return;
        }

        instance.SetActive(false);
        instance.transform.SetParent(pool.parent, false);
        if (!pool.stored.Contains(instance))
        {
            pool.stored.Push(instance);
        }
    }

    GameObject CreateInstance(ObjectPool pool)
    {
        GameObject instance = Instantiate(pool.prefab, pool.parent);
        instance.name = pool.prefab.name;
        poolOfInstance.Add(instance, pool);
        return instance;
    }
}
