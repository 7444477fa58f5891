/*
 * Asset that pairs an Id with an ordered array of pattern light settings.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "PatternLightCollection", menuName = "Data/Pattern Lights/Create Pattern Light Collection", order = 0)]
public class GoldfingerLightCollection : ScriptableObject
{
    [field: SerializeField] public string Id { get; private set; }
    [SerializeField] private GoldfingerLightSettings[] lightsSettings;
    public GoldfingerLightSettings[] LightSettings => lightsSettings;
}
