/*
 * Asset holding a single light pattern that settings objects can point to as a shared override.
 */
using Scriptable;
using UnityEngine;

[CreateAssetMenu(fileName = "PatternPreset", menuName = "Data/Pattern Lights/Create Pattern Preset")]
public class GoldfingerLightPatternPreset : ScriptableObject
{
    [SerializeField] private IPatternLight.LightPattern pattern;
    public IPatternLight.LightPattern Pattern => pattern;
}
