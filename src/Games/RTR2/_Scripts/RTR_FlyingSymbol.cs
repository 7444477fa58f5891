/*
 * Flies one symbol sprite along a quadratic Bezier curve and calls back on arrival. SetVisual sets
 * its sprite, amount text and sprite scale. Fly places it at the start with the start scale and
 * arms the flight. Update then moves it each frame, begins a scale tween toward the end scale at
 * the halfway point, and after the duration runs OnAnimComplete, which resets the state and
 * invokes the callback.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.RTR2._Scripts
{
    public class RTR_FlyingSymbol : MonoBehaviour
    {
        [SerializeField]
        SpriteRenderer visaul;
        [SerializeField]
        TextMeshPro    amountTMP;

        Vector3 startPos;
        Vector3 endPos;
        float   moveDuration;
        float   elapsedTime;
        Vector3 controlPoint;
        bool    run;
        bool    halfWayReached;
        Action  callback;
        float   startScl;
        float   endScl;

        public void SetVisual(Sprite symbolSp, string bonusDispStr = "", float visualScale = 1.0f)
        {
            visaul.sprite        = symbolSp;
            amountTMP.text       = bonusDispStr;
            visaul.transform.localScale = Vector3.one * visualScale;
        }

        public void Fly(Vector3 startPos, Vector3 endPos, float startScl, float endScl, Action callback, float moveTime)
        {
            run            = true;
            halfWayReached = false;
            
            transform.position   = startPos;
            transform.localScale = new Vector3(startScl, startScl, startScl);
            
            this.startPos  = startPos;
            this.endPos    = endPos;
            this.startScl  = startScl;
            this.endScl    = endScl;
            this.callback  = callback;
            moveDuration   = moveTime;
            // The control point is the midpoint pushed 1 to 2 units along x to a random side.
            // Example: start (0,0,0) and end (4,0,0) give midpoint (2,0,0); with 1.5 and sign -1,
            // Vector3.left * 1.5 * -1 is (1.5,0,0), so the curve bows through (3.5,0,0).
            controlPoint   = (startPos + endPos) / 2 + Vector3.left * UnityEngine.Random.Range(1f, 2f) * (UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
        }

        void Update()
        {
            if (!run)
            {
                return;
            }

            if (elapsedTime < moveDuration)
            {
                elapsedTime += Time.deltaTime;
                float t = elapsedTime / moveDuration;
                transform.position = CalculateBezierPoint(t, startPos, controlPoint, endPos);
                // The DOTween scale tween lasts a full moveDuration from the halfway point, so it
                // is still running when the flight ends.
                if (!halfWayReached && elapsedTime >= moveDuration / 2)
                {
                    transform.DOScale(endScl, moveDuration);
                    halfWayReached = true;
                }
            }
            else if (elapsedTime >= moveDuration)
            {
                // Completion runs on the first frame that starts with elapsedTime at or past
                // moveDuration, one frame after the last move.
                OnAnimComplete();
            }
        }

        Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            float u = 1 - t;
            // Example: at t 0.5 the weights are 0.25, 0.5 and 0.25, so the point lies halfway
            // along the curve, pulled toward the control point.
            return (u * u) * p0 + 2 * u * t * p1 + (t * t) * p2;
        }

        void OnAnimComplete()
        {
            // The state is reset before the callback, so the callback can start a new flight on
            // this symbol at once.
            elapsedTime = 0;
            amountTMP.text = "";
            run            = false;
            halfWayReached = false;
            callback?.Invoke();
        }
    }
}
