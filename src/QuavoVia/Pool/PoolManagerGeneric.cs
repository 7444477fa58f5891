using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoVia.Pool
{
    /// <summary>
    /// Keeps clones of m_prefab: Preload of them are made in Awake, at most Capacity are out at
    /// once (0 means no limit), and despawned clones wait inactive for the next Spawn.
    /// </summary>
    public class PoolManagerGeneric<T> : MonoBehaviour where T : PoolObjectBehaviour
    {
        [SerializeField] protected T m_prefab;
        [SerializeField] private int preload;
        [SerializeField] private int capacity;

        public int Preload { get => preload; set => preload = value; }
        public int Capacity { get => capacity; set => capacity = value; }

        protected readonly List<T> spawnedClonesList = new List<T>();
        private readonly Stack<T> pooledClones = new Stack<T>();

        public event Action<T> OnSpawned;
        public event Action<T> OnDespawned;

        protected virtual void Awake()
        {
            for (int i = pooledClones.Count; i < preload; i++)
            {
                pooledClones.Push(CreateClone());
            }
        }

        private T CreateClone()
        {
            T clone = Instantiate(m_prefab, transform);
            clone.gameObject.SetActive(false);
            clone.returnToPool = ReturnToPool;
            return clone;
        }

        /// <summary>
        /// Returns null when there is no prefab or Capacity clones are already out. The clone is
        /// named <paramref name="name"/> when one is given; OnSpawned fires here only when
        /// <paramref name="invokeOnSpawned"/> is set, otherwise the caller fires it with
        /// InvokeOnSpawned once the clone is set up.
        /// </summary>
        public T Spawn(Vector3 position, Quaternion rotation, Transform parent, bool worldPositionStays = false, string name = "", bool invokeOnSpawned = true)
        {
            if (m_prefab == null || (capacity > 0 && spawnedClonesList.Count >= capacity))
            {
                return null;
            }

            T clone = null;
            while (clone == null && pooledClones.Count > 0)
            {
                clone = pooledClones.Pop();
            }
            if (clone == null)
            {
                clone = CreateClone();
            }

            clone.transform.SetParent(parent, worldPositionStays);
            if (worldPositionStays)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            else
            {
                clone.transform.localPosition = position;
                clone.transform.localRotation = rotation;
            }
            if (!string.IsNullOrEmpty(name))
            {
                clone.name = name;
            }

            spawnedClonesList.Add(clone);
            clone.OnSpawn();

            if (invokeOnSpawned)
            {
                InvokeOnSpawned(clone);
            }
            return clone;
        }

        protected void InvokeOnSpawned(T clone)
        {
            OnSpawned?.Invoke(clone);
        }

        /// <summary>
        /// Despawns the clone now, or after <paramref name="delay"/> seconds.
        /// </summary>
        public void Despawn(T clone, float delay = 0f)
        {
            if (clone == null)
            {
                return;
            }

            if (delay > 0f && isActiveAndEnabled)
            {
                StartCoroutine(DespawnAfter(clone, delay));
                return;
            }

            if (clone.isSpawned)
            {
                clone.OnDespawn();
            }
        }

        private IEnumerator DespawnAfter(T clone, float delay)
        {
            yield return new WaitForSeconds(delay);
            Despawn(clone, 0f);
        }

        private void ReturnToPool(PoolObjectBehaviour item)
        {
            T clone = (T)item;
            if (spawnedClonesList.Remove(clone))
            {
                clone.transform.SetParent(transform, false);
                pooledClones.Push(clone);
                OnDespawned?.Invoke(clone);
            }
        }
    }
}
