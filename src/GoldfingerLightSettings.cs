/*
 * Asset describing one pattern, colour, speed and brightness request for the pattern-light device,
 * with an optional preset whose pattern takes precedence.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "PatternLightSettings", menuName = "Data/Pattern Lights/Create Pattern Lights Settings")]
public class GoldfingerLightSettings : ScriptableObject
{
    [Header("This will override the pattern assigned below")]
    [SerializeField] private GoldfingerLightPatternPreset patternOverrider;
    
    [Space(20)]
    [SerializeField] private IPatternLight.LightPattern pattern;
    [SerializeField] private IPatternLight.LightColor color;
    /// <summary>
    /// Unless edited, speed defaults to REGULAR and brightness to MEDIUM.
    /// </summary>
    [SerializeField] private IPatternLight.LightSpeed speed = IPatternLight.LightSpeed.REGULAR;    
    [SerializeField] private IPatternLight.LightBrightness brightness = IPatternLight.LightBrightness.MEDIUM;
    
    public bool HasPatternOverride => patternOverrider != null;
    /// <summary>
    /// Reading the pattern prefers the preset's pattern but leaves the stored field unchanged.
    /// </summary>
    public IPatternLight.LightPattern Pattern => patternOverrider == null? pattern : patternOverrider.Pattern;
    public IPatternLight.LightColor Color => color;
    public IPatternLight.LightSpeed Speed => speed;
    public IPatternLight.LightBrightness Brightness => brightness;

    public void ApplyPatternOverride()
    {
        if (HasPatternOverride)
        {
            // Copies the preset's pattern into the serialized field, so the value stays in place
            // even if the preset is removed later.
            pattern = patternOverrider.Pattern;
        }
    }
}
