/*
 * Moves a pooled trail sprite from a start point to an end point, then hands it back to the pool.
 * MoveTrail shows the trail, plays its director and starts MoveRoutine. It then waits the same
 * collectDuration itself, acting as a watchdog. If the movement has not reported its end by then,
 * MoveTrail stops it and does the cleanup itself. Either path runs onEndAction and then Reset
 * before the trail rejoins availableTrails.
 */
using System;
using System.Collections;
using _Core._Scripts.Utility;
using QuavoVia.Easing;
using QuavoVia;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_CollectorTrailManager : CollectorTrailManager
    {
        protected override IEnumerator MoveTrail(CollectorTrail trail, Vector3 startPosition, Vector3 endPosition,
                                                 Action<CollectorTrail> onEndAction)
        {
            trail.spriteRenderer.forceRenderingOff = false;
            trail.gameObject.SetActive(true);
            trail.spriteRenderer.SetAlpha(1.0f);
            trail.spriteRenderer.sortingOrder = 50;

            trail.playableDirector.Play();

            // Set by MoveRoutine's end callback, so the timeout branch below runs cleanup only
            // when the movement has not already finished it.
            bool moveEnded = false;
            Coroutine move = StartCoroutine(MoveRoutine(trail, startPosition, endPosition, t =>
            {
                moveEnded = true;
                onEndAction?.Invoke(t);
            }));

            yield return YieldInstructionUtility.RequestWaitForSeconds(collectDuration);

            if (!moveEnded)
            {
                StopCoroutine(move);
                trail.spriteRenderer.transform.localPosition = Vector3.zero;

                onEndAction?.Invoke(trail);

                trail.Reset();
                availableTrails.Add(trail);
            }
        }

        private IEnumerator MoveRoutine(CollectorTrail trail, Vector3 startPosition, Vector3 endPosition,
                                        Action<CollectorTrail> onEndAction)
        {
            // The 0-to-1 progress is linear, so the curves alone shape the path and the scale-up
            // from zero to full size.
            yield return CoroutineUtility.FloatRoutine(0f, 1f, collectDuration, EaseStyle.Linear, result =>
            {
                trail.spriteRenderer.transform.position =
                    Vector3.LerpUnclamped(startPosition, endPosition, positionCollectCurve.Evaluate(result.value));
                trail.spriteRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one,
                    scaleCollectCurve.Evaluate(result.value));
            });

            trail.spriteRenderer.transform.localPosition = Vector3.zero;

            onEndAction?.Invoke(trail);

            trail.Reset();

            // The check stops a trail from being pooled twice if both end paths reach this point.
            if (!availableTrails.Contains(trail))
                availableTrails.Add(trail);
        }
    }
}
