using System;
using UnityEngine;

namespace QuavoVia.Pool
{
    /// <summary>
    /// An object a PoolManagerGeneric hands out: OnSpawn shows it, OnDespawn hides it and returns it
    /// to the pool that spawned it.
    /// </summary>
    public class PoolObjectBehaviour : MonoBehaviour
    {
        public bool isSpawned { get; private set; }

        /// <summary>
        /// Set by the pool that owns this object; called when the object is despawned.
        /// </summary>
        internal Action<PoolObjectBehaviour> returnToPool;

        public virtual void OnSpawn()
        {
            isSpawned = true;
            gameObject.SetActive(true);
        }

        public virtual void OnDespawn()
        {
            bool wasSpawned = isSpawned;
            isSpawned = false;
            gameObject.SetActive(false);
            if (wasSpawned)
            {
                returnToPool?.Invoke(this);
            }
        }
    }
}
