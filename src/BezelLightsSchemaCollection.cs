/*
 * Asset holding the schema definitions that QuixantLightController indexes by its current schema
 * number.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BezelLightsSchemaCollection", menuName = "Data/BezelLights/Create Lights Schema Collection")]
public class BezelLightsSchemaCollection : ScriptableObject
{
    [field: SerializeField]
    public BezelLightsSchemaDefinition[] schemasDefinitions { get; private set; }
}
