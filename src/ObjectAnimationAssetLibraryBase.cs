using UnityEngine;

/// <summary>
/// Non-generic handle for an asset library of frame animations, so a controller can be reached
/// without knowing its frame and id types.
/// </summary>
public abstract class ObjectAnimationAssetLibraryBase : ScriptableObject
{
}
