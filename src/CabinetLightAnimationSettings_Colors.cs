/*
 * Asset holding a gradient, curve and time multiplier that a light clip uses instead of its own
 * color fields when set as its colors override.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorsLightAnimationSettings", menuName = "Data/BezelLights/Colors LightAnimationSettings")]
public class CabinetLightAnimationSettings_Colors : ScriptableObject
{
    [SerializeField]
    public Gradient ColorGradient = new Gradient();

    [SerializeField]
    public AnimationCurve ColorCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [SerializeField]
    public float ColorCurveTimeMultiplier = 1f;
}
