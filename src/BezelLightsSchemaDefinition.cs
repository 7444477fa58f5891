/*
 * Asset describing one bezel light layout as five stripes: top, left, bottom, right and belly.
 * Each stripe pairs a light channel with the IDs of the lights it drives. QuixantLightController
 * assigns one of these to every data sender it spawns, picked by the current schema.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BezelLightsSchemaDefinition", menuName = "Data/BezelLights/Create Lights Schema Definition")]
public class BezelLightsSchemaDefinition : ScriptableObject
{
    [System.Serializable]
    public class StripeDefinition
    {
        [field: SerializeField]
        public ELightChannel channel { get; private set; }

        [field: SerializeField]
        public int[] lightsID { get; private set; }
    }

    [field: SerializeField]
    public StripeDefinition top { get; private set; }
    [field: SerializeField]
    public StripeDefinition left { get; private set; }
    [field: SerializeField]
    public StripeDefinition bottom { get; private set; }
    [field: SerializeField]
    public StripeDefinition right { get; private set; }
    [field: SerializeField]
    public StripeDefinition belly { get; private set; }
}
