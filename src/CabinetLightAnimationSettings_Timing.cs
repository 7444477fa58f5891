/*
 * Asset that replaces a light clip's timing when assigned: delay, offset, multiplier, fixed time,
 * remap curve, and the flat color used when Animated is false.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TimingLightAnimationSettings", menuName = "Data/BezelLights/Timing LightAnimationSettings")]
public class CabinetLightAnimationSettings_Timing : ScriptableObject
{
    [SerializeField]
    public float Delay;

    [SerializeField]
    public bool UseFixedTime;

    [SerializeField]
    public bool Animated;

    [SerializeField]
    public float FixedTime;

    [SerializeField]
    public float TimeOffset;

    [SerializeField]
    public float TimeMultiplier = 1f;

    [SerializeField]
    public Color Color = Color.white;

    [SerializeField]
    public AnimationCurve TimeRemapCurve = AnimationCurve.Linear(0, 0, 1, 1);
}
