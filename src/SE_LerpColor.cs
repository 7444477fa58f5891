/*
 * An asset that holds a fade curve, a bright and a faded color, and a speed setting.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FadeColor", menuName = "ScriptableEffects/FadeColor", order = 1)]
public class SE_LerpColor : ScriptableObject
{
    public AnimationCurve curve;
    public Color brightColor;
    public Color fadedColor;

    [Range(0, 10)]
    [SerializeField] private float fadeSpeed;
    const float SPEED_RANGE = 10f;

    /// <summary>
    /// Reverses the slider value: 0 gives 10, 10 gives 0, and 3 gives 7.
    /// </summary>
    public float getAdjustedSpeed()
    {
        return Mathf.Abs(this.fadeSpeed - SPEED_RANGE);
    }
}
