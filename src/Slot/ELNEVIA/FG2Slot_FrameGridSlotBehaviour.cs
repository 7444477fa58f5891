/*
 * Positions a frame sprite on a grid slot and shows or hides it without deactivating the object.
 */
using UnityEngine;

namespace Slot.ELNEVIA {
    public class FG2Slot_FrameGridSlotBehaviour: MonoBehaviour {
        [SerializeField] private SpriteRenderer frameSpriteRenderer;
        public FG2Slot_GridSlotBase slotRef { get; private set; }

        /// <summary>
        /// A null slot keeps the previous reference and position. The frame is still hidden and
        /// activated.
        /// </summary>
        public void Setup(FG2Slot_GridSlotBase slotRef) {
            if (slotRef != null) {
                this.slotRef = slotRef;
                transform.position = slotRef.transform.position;
            }
            
            SetVisible(false);
            gameObject.SetActive(true);
        }

        public void SetVisible(bool visible) {
            // forceRenderingOff hides the sprite while the GameObject stays active.
            frameSpriteRenderer.forceRenderingOff = !visible;
        }
    }
}
