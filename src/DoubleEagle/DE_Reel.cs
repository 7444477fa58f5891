using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Blurred reel strip behind one grid column. It scrolls down while looping is allowed,
    /// wrapping to resetPosition at minY, and once looping stops it settles at maxY.
    /// </summary>
    public class DE_Reel : MonoBehaviour
    {
        public List<SpriteRenderer> Symbols = new List<SpriteRenderer>();

        [SerializeField] private Vector2 resetPosition;
        [SerializeField] private float minY;
        [SerializeField] private float maxY;

        private Vector2 defaultPosition;
        private Coroutine reelSpinCoroutine;
        private bool canLoop;

        public void SetLoopStatus(bool value)
        {
            canLoop = value;
        }

        private void Start()
        {
            defaultPosition = transform.localPosition;
            // The wrap keeps the reel's own x, so it only moves the strip vertically.
            resetPosition.x = transform.localPosition.x;
        }

        /// <summary>
        /// A restart stops the earlier spin, so two routines never move the strip at once. The
        /// strip ends exactly on maxY.
        /// </summary>
        public void StartSpining(float speed, float delay, Action onComplete = null)
        {
            if (reelSpinCoroutine != null)
            {
                StopCoroutine(reelSpinCoroutine);
            }

            reelSpinCoroutine = StartCoroutine(SpinRoutine(speed, delay, () =>
            {
                transform.localPosition = new Vector3(defaultPosition.x, maxY);
                onComplete?.Invoke();
            }));
        }

        private IEnumerator SpinRoutine(float speed, float delay, Action onComplete)
        {
            transform.localPosition = defaultPosition;
            yield return new WaitForSeconds(delay);

            // Looping already off when the delay ends means only the final descent runs.
            while (canLoop)
            {
                transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed * Time.deltaTime);
                if (transform.localPosition.y <= minY)
                {
                    transform.localPosition = resetPosition;
                }
                yield return null;
            }

            while (transform.localPosition.y > maxY)
            {
                transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y - speed * Time.deltaTime);
                yield return null;
            }

            onComplete();
        }
    }
}
