/*
 * Runs a fixed pool of collector trails. StartTrail takes a free trail from availableTrails,
 * waiting one frame at a time while none is free, and MoveTrail then flies it from a start point
 * to an end point over collectDuration. Position and scale follow two animation curves sampled
 * from a linear 0–1 progress, so the curves alone shape the motion. When the flight ends, the
 * callback receives the trail, which is then reset and returned to the free list. Until Start has
 * run, the free list is null and StartTrail keeps waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.Serialization;

namespace Slot.ELNEVIA
{
    public class CollectorTrailManager : MonoBehaviour
    {
        public event Action OnCollectorMoveStartEvent;

        public event Action OnCollectorMoveEndEvent;

        [Header("Configuration")]
        [SerializeField]
        protected List<CollectorTrail> trails;

        [SerializeField]
        protected AnimationCurve positionCollectCurve;

        [SerializeField]
        protected AnimationCurve scaleCollectCurve;

        [SerializeField]
        protected float collectDuration = 1f;

        /// <summary>
        /// Trails not currently in flight. Start copies it from trails, so taking and returning
        /// entries leaves the serialized list intact.
        /// </summary>
        protected List<CollectorTrail> availableTrails;

        protected virtual void Start()
        {
            availableTrails = new List<CollectorTrail>(trails);
            _ = Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>().bonuses[0];
        }

        public virtual IEnumerator StartTrail(Vector3 startPosition, Vector3 endPosition, Action<CollectorTrail> onEndAction)
        {
            CollectorTrail availableTrail = GetAvailableTrail();
            // When every trail is in flight, this polls once per frame with no timeout, until some
            // MoveTrail returns a trail to the list.
            while (availableTrail == null)
            {
                yield return null;
                availableTrail = GetAvailableTrail();
            }
            yield return MoveTrail(availableTrail, startPosition, endPosition, onEndAction);
        }

        protected virtual IEnumerator MoveTrail(CollectorTrail trail, Vector3 startPosition, Vector3 endPosition, Action<CollectorTrail> onEndAction)
        {
            // Undoes HideTrails, which only sets forceRenderingOff, so a hidden trail renders
            // again when it is reused.
            trail.spriteRenderer.forceRenderingOff = false;
            trail.gameObject.SetActive(true);
            trail.spriteRenderer.SetAlpha(1f);
            trail.spriteRenderer.sortingOrder = 50;
            trail.playableDirector.Play();
            yield return CoroutineUtility.FloatRoutine(0f, 1f, collectDuration, EaseStyle.Linear, delegate(UpdateResult<float> onUpdate)
            {
                // LerpUnclamped lets curve values outside 0–1 overshoot. For example, a position
                // curve value of 1.2 places the sprite 20% beyond endPosition.
                trail.spriteRenderer.transform.position = Vector3.LerpUnclamped(startPosition, endPosition, positionCollectCurve.Evaluate(onUpdate.value));
                trail.spriteRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, scaleCollectCurve.Evaluate(onUpdate.value));
            });
            
            // The flight moved the sprite renderer's transform, so this puts it back at its
            // parent's origin before the trail is reused.
            trail.spriteRenderer.transform.localPosition = Vector3.zero;
            // The callback sees the trail still active. Reset only deactivates it afterwards.
            onEndAction?.Invoke(trail);
            trail.Reset();
            // Returned trails go to the end of the list while GetAvailableTrail takes index 0, so
            // trails are reused in rotation.
            availableTrails.Add(trail);
        }

        protected CollectorTrail GetAvailableTrail()
        {
            if (availableTrails == null || availableTrails.Count == 0)
            {
                return null;
            }

            CollectorTrail collectorTrail = availableTrails[0];
            availableTrails.Remove(collectorTrail);
            return collectorTrail;
        }

        /// <summary>
        /// Only stops rendering. The trails stay in their current pool and active state, and
        /// MoveTrail turns rendering back on.
        /// </summary>
        public void HideTrails()
        {
            foreach (CollectorTrail trail in trails)
            {
                trail.spriteRenderer.forceRenderingOff = true;
            }
        }
    }
}
