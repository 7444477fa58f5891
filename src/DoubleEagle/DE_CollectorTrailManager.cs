/*
 * Animates one collector trail sprite from a start point to an end point and returns it to the
 * pool of available trails. MoveTrail starts MoveRoutine and also waits collectDuration itself, so
 * the end callback fires on whichever path finishes first, guarded by a local flag.
 */
using System.Collections;
using QuavoVia.Easing;
using UnityEngine;
using _Core._Scripts.Utility;


namespace DoubleEagle
{
    public class DE_CollectorTrailManager : CollectorTrailManager
    {
        private bool collectEnded;
        protected override IEnumerator MoveTrail(CollectorTrail trail, Vector3 startPosition, Vector3 endPosition, System.Action<CollectorTrail> onEndAction)
        {
            trail.spriteRenderer.forceRenderingOff = false;
            trail.gameObject.SetActive(true);
            trail.spriteRenderer.SetAlpha(1f);
            // The sorting order of 50 makes the trail draw above most other sprites while it
            // flies.
            trail.spriteRenderer.sortingOrder = 50;
            trail.playableDirector.Play();
            collectEnded = false;
            bool trailEnded = false;
            // The wrapped callback sets trailEnded before passing the trail on, so the check after
            // the wait knows the routine has already finished, called back and pooled the trail.
            Coroutine move = StartCoroutine(MoveRoutine(trail, startPosition, endPosition, t => { trailEnded = true; onEndAction?.Invoke(t); }));
            yield return YieldInstructionUtility.RequestWaitForSeconds(collectDuration);
            if (!trailEnded)
            {
                // If the routine has not finished within collectDuration, it is stopped and the
                // same end steps run here, so onEndAction fires exactly once on either path.
                StopCoroutine(move);
                trail.spriteRenderer.transform.localPosition = Vector3.zero;
                onEndAction?.Invoke(trail);
                trail.Reset();
                availableTrails.Add(trail);
            }
        }

        private IEnumerator MoveRoutine(CollectorTrail trail, Vector3 startPosition, Vector3 endPosition, System.Action<CollectorTrail> onEndAction)
        {
            yield return CoroutineUtility.FloatRoutine(0, 1f, collectDuration, EaseStyle.Linear, onUpdate =>
            {
                // LerpUnclamped lets curve values outside 0–1 overshoot or undershoot the
                // endpoints, and the scale grows from zero to full size along its own curve.
                trail.spriteRenderer.transform.position = Vector3.LerpUnclamped(startPosition, endPosition,
                                                            positionCollectCurve.Evaluate(onUpdate.value));
                trail.spriteRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, scaleCollectCurve.Evaluate(onUpdate.value));
            });
            trail.spriteRenderer.transform.localPosition = Vector3.zero;
            onEndAction?.Invoke(trail);
            trail.Reset();
            // The Contains check keeps the trail from being added to the pool twice.
            if (!availableTrails.Contains(trail))
                availableTrails.Add(trail);
            collectEnded = true;
        }
    }
}
