using UnityEngine;

/// <summary>
/// Texture frame animations by object name, for material animations.
/// </summary>
public class TextureAnimationAssetLibrary : ObjectAnimationAssetLibrary<Texture, string>
{
}
