/*
 * Tints a set of column background sprites between white and a faded colour. The tint can be set
 * directly or animated over time through a curve-driven routine. ForceStop halts every running
 * fade.
 */
using UnityEngine;
using _Core;

namespace DoubleEagle
{
    public class DE_GridColumnBackgroundBehaviour : MonoBehaviour
    {
        [SerializeField] private AnimationCurve fadeAnimCurve;
        [SerializeField] protected SpriteRenderer[] columns;
        [SerializeField] protected Color fadedColumnsColor = new Color(0.92f, 0.92f, 0.92f, 1f);
        
        private float backgroundColumnsFadeAmount;
        
        public AnimRoutine fadeInBackgroundAnimRoutine { get; private set; }
        
        /// <summary>
        /// 0 gives white and 1 gives fadedColumnsColor; the amount is stored as the starting point
        /// for later fades.
        /// </summary>
        public void SetBackgroundFade(float fadeAmount)
        {
            backgroundColumnsFadeAmount = fadeAmount;
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].color = Color.Lerp(Color.white, fadedColumnsColor, fadeAmount);
            }
        }
        
        public void ForceStop()
        {
            StopAllCoroutines();
        }
        
        /// <summary>
        /// Each update blends from the value the previous update applied. For example, going from 0
        /// toward 1 with curve values 0.5 and then 0.6 gives 0.5 and then 0.8. A new fade doesn't
        /// stop an earlier one.
        /// </summary>
        public AnimRoutine FadeBackgroundTo(float fadeAmount, float duration = 0.25f)
        {
            fadeInBackgroundAnimRoutine = CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0f, 1f, duration), Interpolator.Get(fadeAnimCurve), result =>
            {
                SetBackgroundFade(Mathf.Lerp(backgroundColumnsFadeAmount, fadeAmount, result.value));
            });
            StartCoroutine(fadeInBackgroundAnimRoutine);
            return fadeInBackgroundAnimRoutine;
        }
    }
}
