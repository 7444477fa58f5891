using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Frame drawn around one winline slot. Setup places it on the slot and leaves it active but
    /// hidden; SetVisible shows or hides its sprite without deactivating it.
    /// </summary>
    public class DE_FrameGridSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer frameSpriteRenderer;

        public DE_GridSlotBase slotRef { get; private set; }

        public void Setup(DE_GridSlotBase slotRef)
        {
            // A null slot keeps the previous slot and position.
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
            frameSpriteRenderer.forceRenderingOff = !visible;
        }
    }
}
