/*
 * Asset that replaces a light clip's range: start and end as percentages of the light count,
 * optionally reversed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RangeLightAnimationSettings", menuName = "Data/BezelLights/Range LightAnimationSettings")]
public class CabinetLightAnimationSettings_Range : ScriptableObject
{
    [SerializeField]
    public bool Reversed;

    [SerializeField]
    public float StartRange;

    [SerializeField]
    public float EndRange = 100;
}
