/*
 * Asset that replaces a light clip's iteration settings when assigned; the clip uses these to
 * choose which light indices are lit and which are black.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "IterationLightAnimationSettings", menuName = "Data/BezelLights/Iteration LightAnimationSettings")]
public class CabinetLightAnimationSettings_Iteration : ScriptableObject
{
    [SerializeField]
    public bool UseSpaceBeween;

    [SerializeField]
    public float Each = 1f;

    [SerializeField]
    public float EachOffset = 1f;

    [SerializeField]
    public float EachSpaceBetween = 1f;
}
