/*
 * A reusable trail sprite with a timeline. It remembers its world position at Start, and Reset
 * moves it back there and deactivates it.
 */
using DG.Tweening;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Slot.ELNEVIA
{
    public class CollectorTrail : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        public SpriteRenderer spriteRenderer;

        [SerializeField]
        public PlayableDirector playableDirector;

        protected Vector3 initialPosition;

        protected virtual void Start()
        {
            initialPosition = transform.position;
        }

        /// <summary>
        /// Reset relies on Start having stored initialPosition. Before Start runs, the field is
        /// still the zero vector, so the trail would move to the origin.
        /// </summary>
        public virtual void Reset()
        {
            transform.position = initialPosition;
            gameObject.SetActive(false);
        }
    }
}
