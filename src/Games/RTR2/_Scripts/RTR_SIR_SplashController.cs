/*
 * Plays the reveal splash for a picked coin: a grid splash at the coin, then an oil trail that
 * travels to the board position for the pick type, then a board splash there. Afterwards it raises
 * OnEndSplashEvent with the coin. The coin is stored in targetCoin for the length of the
 * coroutine, so a second PlaySplash before the first finishes makes both events report the second
 * coin.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_SIR_SplashController : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem gridSplash;

        [SerializeField]
        private ParticleSystem boardSplash;

        [SerializeField]
        private Transform oilTrail;

        [SerializeField]
        private float trailMovementDuration = 0.5f;

        /// <summary>
        /// Indexed by the RTR_PickType integer value, so the entries follow enum order.
        /// </summary>
        [SerializeField]
        private Transform[] splashTargetPositions;

        [SerializeField]
        private float centerOffset = 0.5f;

        private RTR_SIR_Coin targetCoin;

        public event Action<RTR_SIR_Coin> OnEndSplashEvent;

        #region Public

        public void PlaySplash(RTR_SIR_Coin coin, RTR_PickType pick)
        {
            Transform targetTransform = PickTypeToTargetPosition(pick);

            Vector3 origin = coin.transform.position;
            gridSplash.transform.position = origin;
            boardSplash.transform.position = targetTransform.position;
            oilTrail.transform.position = origin;

            targetCoin = coin;
            StartCoroutine(Splash_Routine(origin, boardSplash.transform.position));
        }

        #endregion

        #region Private

        private IEnumerator Splash_Routine(Vector3 origin, Vector3 end)
        {
            gridSplash.Play();
            oilTrail.gameObject.SetActive(true);

            float lerpValue = 0;
            while (lerpValue < 1f)
            {
                // For example, a 0.5 second duration at 60 frames per second advances about 0.033
                // per frame, roughly 30 frames; Vector3.Slerp clamps the final overshoot to the
                // end point.
                lerpValue += Time.deltaTime / trailMovementDuration;
                oilTrail.transform.position = Vector3.Slerp(origin, end, lerpValue);
                yield return null;
            }

            oilTrail.gameObject.SetActive(false);
            boardSplash.Play();

            // Raised as soon as the board splash starts playing, not when it finishes.
            OnEndSplashEvent?.Invoke(targetCoin);
        }

        private Transform PickTypeToTargetPosition(RTR_PickType type)
        {
            return splashTargetPositions[(int)type];
        }
        #endregion
    }
}
