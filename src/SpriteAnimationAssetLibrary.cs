using UnityEngine;

/// <summary>
/// Sprite frame animations by object name, for sprite, UI image and line renderers.
/// </summary>
public class SpriteAnimationAssetLibrary : ObjectAnimationAssetLibrary<Sprite, string>
{
}
