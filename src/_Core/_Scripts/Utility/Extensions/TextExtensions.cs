/*
 * Tweening helpers for UI Text that run as coroutines on a host MonoBehaviour, so a tween stops if
 * that host is disabled or destroyed.
 */
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.UI;

namespace _Core._Scripts.Utility.Extensions
{

    public static class TextExtensions
    {
        public static void SetColor(this Text text, Color color)
        {
            text.color = color;
        }
        
        /// <summary>
        /// Tweens alpha with the chosen easing, from the text's alpha as read at call time to the
        /// target, writing each step through SetAlpha.
        /// </summary>
        public static void CrossFadeAlpha(this Text text, MonoBehaviour host, float alpha, float duration,
            EaseStyle easeStyle = EaseStyle.Linear)
        {
            void UpdateAction(UpdateResult<float> result) =>
                text.SetAlpha(result.value);
            
            var color = text.color;
            host.StartCoroutine(CoroutineUtility.FloatRoutine(color.a, alpha, duration, easeStyle, UpdateAction));
        }
        
        /// <summary>
        /// Same pattern for the whole colour, tweening from the current colour to the given one.
        /// </summary>
        public static void ColorTo(this Text text, MonoBehaviour host, Color color, float duration,
            EaseStyle easeStyle = EaseStyle.Linear)
        {
             void UpdateAction(UpdateResult<Color> result) =>
                text.SetColor(result.value);
             
            var startColor = text.color;
            host.StartCoroutine(CoroutineUtility.ColorRoutine(startColor, color, duration, easeStyle, UpdateAction));
        }
    }
}
