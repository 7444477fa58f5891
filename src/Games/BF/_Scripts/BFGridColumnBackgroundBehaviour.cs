/*
 * Tints the grid's column background sprites between white and a faded colour, either at once or
 * over time through a curve-driven coroutine.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFGridColumnBackgroundBehaviour : MonoBehaviour
    {
        [SerializeField] protected Color fadedColumnsColor = new (0.92f, 0.92f, 0.92f, 1f);
        [SerializeField] AnimationCurve fadeAnimCurve;
        [SerializeField] protected SpriteRenderer[] columns;

        float backgroundColumnsFadeAmount;
        public AnimRoutine fadeInBackgroundAnimRoutine { get; private set; }

        /// <summary>
        /// 0 gives white and 1 gives fadedColumnsColor. The amount is stored, so a later fade
        /// starts from it.
        /// </summary>
        public void SetBackgroundFade(float fadeAmount)
        {
            backgroundColumnsFadeAmount = fadeAmount;

            for (var index = 0; index < columns.Length; index++)
            {
                var col = columns[index];
                col.color = Color.Lerp(Color.white, fadedColumnsColor, fadeAmount);
            }
        }

        /// <summary>
        /// Stops every coroutine on this behaviour, including a running fade.
        /// </summary>
        public void ForceStop()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Progress runs from 0 to 1 over duration. Each tick stores the new amount, so the next
        /// tick lerps from that value rather than from the value at call time.
        /// </summary>
        public AnimRoutine FadeBackgroundTo(float fadeAmount, float duration = .25f)
        {
            fadeInBackgroundAnimRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, duration),
                Interpolator.Get(fadeAnimCurve), result =>
                {
                    SetBackgroundFade(Mathf.Lerp(backgroundColumnsFadeAmount, fadeAmount, result.value));
                }, null);

            StartCoroutine(fadeInBackgroundAnimRoutine);

            return fadeInBackgroundAnimRoutine;
        }
    }
}
