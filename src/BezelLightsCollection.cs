/*
 * Asset that holds an Id, one default playable collection and an array of alternative animation
 * schema collections, which are looked up by zero-based index.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BezelLightsCollection", menuName = "Data/BezelLights/Create Lights Collection")]
public class BezelLightsCollection : ScriptableObject
{
    [field: SerializeField]
    public string Id { get; private set; }

    [SerializeField]
    private PlayableAssetCollection defaultSchema;
    [SerializeField]
    private PlayableAssetCollection[] animationSchemas;

    public int SchemasCount => animationSchemas.Length;
    public PlayableAssetCollection DefaultSchema => defaultSchema;

    public PlayableAssetCollection GetLightCollection(int schema)
    {
        // The index is not checked, so any value outside 0 to SchemasCount - 1 throws
        // IndexOutOfRangeException.
        return animationSchemas[schema];
    }
}
