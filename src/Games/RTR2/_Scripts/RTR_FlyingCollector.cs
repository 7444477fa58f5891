/*
 * Moves and scales an object with DOTween, keeps the index given at setup and raises an event
 * carrying itself when a Fly tween completes.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_FlyingCollector : MonoBehaviour 
    {
        public int positionIndex {get; private set;}
        public event System.Action<RTR_FlyingCollector> OnEndFlyEvent;

        public void SetupFly(int onTowerIndex)
        {
            positionIndex = onTowerIndex;
        }

        /// <summary>
        /// The target position is read once when the tween is created. The tween is returned so the
        /// caller can chain or wait on it.
        /// </summary>
        public TweenerCore<Vector3, Vector3, VectorOptions> Fly(Transform target, float duration)
        {
            return transform.DOMove(target.transform.position, duration).OnComplete(OnEndFly);
        }

        public TweenerCore<Vector3, Vector3, VectorOptions> Scale(Vector3 targetScale, float duration)
        {
            return transform.DOScale(targetScale, duration);
        }

        void OnEndFly()
        {
            OnEndFlyEvent?.Invoke(this);
        }
    }
}
