/*
 * Scrolls one reel strip downward. StartSpining stops any running spin and starts SpinCO. SpinCO
 * snaps the strip to its starting position, waits the delay, and then moves it down at speed units
 * per second while looping is allowed, wrapping back to resetPosition whenever it reaches minY.
 * After SetLoopStatus(false), it keeps moving until y is at or below maxY. The completion callback
 * then snaps the strip to exactly maxY and calls onComplete. If looping is off when the delay
 * ends, only this final stretch runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_Reel : MonoBehaviour
    {
        public List<SpriteRenderer> Symbols = new List<SpriteRenderer>();

        [SerializeField] private Vector2 resetPosition;
        [SerializeField] private float minY;
        [SerializeField] private float maxY;

        private Vector2 defaultPosition;
        private Coroutine reelSpinCoroutine;
        private const float SPEED_MULTIPLIER = 1 / 3f;
        private bool canLoop;

        public void SetLoopStatus(bool value)
        {
            canLoop = value;
        }

        private void Start()
        {
            defaultPosition = transform.localPosition;
            // The reset x is copied from the start position, so wrapping moves the strip only
            // vertically.
            resetPosition.x = transform.localPosition.x;
        }

        public void StartSpining(float speed, float delay, Action onComplete = null)
        {
            // Stopping the previous spin keeps two coroutines from moving the same transform; the
            // earlier onComplete is never called.
            if (reelSpinCoroutine != null)
            {
                StopCoroutine(reelSpinCoroutine);
            }

            reelSpinCoroutine = StartCoroutine(SpinCO(speed, delay, () =>
            {
                // The last frame's step usually overshoots. For example, 0.3 above maxY with a 0.5
                // step ends 0.2 below it, so the position is snapped to exactly maxY.
                transform.localPosition = new Vector3(defaultPosition.x, maxY);
                onComplete?.Invoke();
            }));
        }

        private IEnumerator SpinCO(float speed, float delay, Action onComplete = null)
        {
            transform.localPosition = defaultPosition;

            yield return new WaitForSeconds(delay);

            while (canLoop)
            {
                // Each frame moves the strip speed × deltaTime; for example, a speed of 6 at 60
                // fps moves it 0.1.
                transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - (speed * Time.deltaTime));

                if (transform.localPosition.y <= minY)
                {
                    transform.localPosition = resetPosition;
                }

                yield return null;
            }

            while (transform.localPosition.y > maxY)
            {
                transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - (Time.deltaTime * speed));

                yield return null;
            }

            onComplete?.Invoke();
        }
    }
}
