/*
 * Exposes one collectible item's sprite, glow sprite, slot transform and sprite animation
 * controller, all set in the inspector and read-only to other code.
 */
using System;

using UnityEngine;


namespace DoubleEagle
{
    [Serializable]
    public class DE_CollectItem : MonoBehaviour
    {
        [field: SerializeField] public SpriteRenderer       sprite              { get; private set; }
        [field: SerializeField] public SpriteRenderer       spriteGlow          { get; private set; }
        [field: SerializeField] public Transform            slot                { get; private set; }
        [field: SerializeField] public SpriteAnimationController animationController    { get; private set; }
    }
}
