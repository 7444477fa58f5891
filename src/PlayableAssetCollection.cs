/*
 * Asset wrapping an array of Timeline playable assets, which BezelLightsCollection uses as its
 * schema collections.
 */
using UnityEngine;
using UnityEngine.Playables;

[CreateAssetMenu(fileName = "PlayableAssetCollection", menuName = "Data/Timeline/Playables Collection")]
public class PlayableAssetCollection : ScriptableObject
{
    [field: SerializeField]
    public PlayableAsset[] PlaybleAssets { get; private set; }
}
