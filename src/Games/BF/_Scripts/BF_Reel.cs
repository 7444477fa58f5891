/*
 * Scrolls one reel of sprites downward in local space. While looping is allowed, it moves down at
 * the given speed and wraps to resetPosition on reaching minY. Once SetLoopStatus(false) is
 * called, it keeps moving until at or below maxY, then snaps to maxY and runs the completion
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BF_Reel:MonoBehaviour
    {
        public List<SpriteRenderer> Symbols= new List<SpriteRenderer>();
        [SerializeField] private Vector2 resetPosition;
        [SerializeField] private float minY;
        [SerializeField] private float maxY;
        private Vector2 defaultPosition;
        private Coroutine reelSpinCoroutine;
        private const float SPEED_MULTIPLIER = (1.0f/3.0f);
        private bool canLoop;

        public void SetLoopStatus(bool value)
        {
            canLoop = value;
        }
        private void Start()
        {
            defaultPosition = transform.localPosition;
            // resetPosition keeps its serialized y but takes the reel's x, so wrapping does not
            // shift the reel sideways.
            resetPosition.x = transform.localPosition.x;
        }

        public void StartSpining(float speed, float delay, Action onComplete=null)
        {
            // Only one spin runs at a time; starting again stops the old coroutine, and the old
            // callback then never runs.
            if (reelSpinCoroutine != null)
            {
                StopCoroutine(reelSpinCoroutine);
            }
            reelSpinCoroutine = StartCoroutine(SpinCO(speed,delay,()=>
            {
                transform.localPosition = new Vector3(defaultPosition.x, maxY);
                onComplete?.Invoke();
            }));

        }

        private IEnumerator SpinCO(float speed,float delay, Action onComplete=null)
        {
            // Every spin restarts from the position captured in Start, before the delay.
            transform.localPosition = defaultPosition;
            yield return new WaitForSeconds(delay);
            // canLoop is read after the delay; if it is false by then, the reel goes straight to
            // the stopping phase.
            while (canLoop)
            {
                transform.localPosition =
                    new Vector2(transform.localPosition.x,transform.localPosition.y - (speed) * Time.deltaTime);
                if (transform.localPosition.y<=minY)
                {
                    transform.localPosition = resetPosition;
                }
                yield return null;
            }

            // For example, with y 1.5, maxY 1, speed 3 and 0.1 s frames, y goes to 1.2 then 0.9,
            // and the wrapper then snaps it to 1.
            while (transform.localPosition.y>maxY)
            {
                transform.localPosition =
                    new Vector2(transform.localPosition.x, transform.localPosition.y - Time.deltaTime*speed);
                yield return null;
            }
            onComplete?.Invoke();
        }
    }
}
