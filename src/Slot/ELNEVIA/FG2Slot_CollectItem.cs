/*
 * Holds serialized references for a collect item: its sprite, glow sprite, slot transform and
 * sprite animation controller. Other code can read them, but they are set in the Inspector.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    [System.Serializable]
    public class FG2Slot_CollectItem : MonoBehaviour
    {
        [field: SerializeField]
        public SpriteRenderer sprite { get; private set; }

        [field: SerializeField]
        public SpriteRenderer spriteGlow { get; private set; }
        
        [field: SerializeField]
        public Transform slot { get; private set; }
        
        [field: SerializeField]
        public SpriteAnimationController animationController { get; private set; }
    }
}
