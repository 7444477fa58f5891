/*
 * Frame drawn over a grid slot. Setup stores the slot, moves the frame onto the slot's position
 * and activates it hidden. SetVisible then shows or hides it.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFFrameGridSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer frameSpriteRenderer;
        public BFGridSlotBase slotRef { get; private set; }

        public void Setup(BFGridSlotBase slotRef)
        {
            // A null slot leaves the previous slotRef and position in place.
            if (slotRef != null)
            {
                this.slotRef = slotRef;
                transform.position = slotRef.transform.position;
            }

            SetVisible(false);
            gameObject.SetActive(true);
        }

        public void SetVisible(bool visible)
        {
            // forceRenderingOff hides the sprite while the GameObject stays active.
            frameSpriteRenderer.forceRenderingOff = !visible;
        }
    }
}
