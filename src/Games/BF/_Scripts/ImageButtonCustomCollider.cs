using UnityEngine;

namespace Games.BF._Scripts
{
    /// <summary>
    /// Child class of ImageButton that uses a collider instead of the img raycast target for interaction.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public sealed class ImageButtonCustomCollider : ImageButton
    {
        Collider2D coliller2D;
        
        protected override void Awake()
        {
            // Get reference to the collider
            coliller2D = GetComponent<Collider2D>();

            base.Awake();

            // disable raycast on image
            img.raycastTarget = false;
            // Make collider is trigger for clicking
            coliller2D.isTrigger = true;
        }
        
        /// <summary>
        /// Overwrite the collider interaction instead of the raycast image
        /// </summary>
        public override bool Interactable
        {
            get
            {
                // With autoplay blocking on, the button reports non-interactable while the
                // autoplay terminal is active; a disabled collider always makes it
                // non-interactable.
                bool isInteractable = interactable;
                if(disabledInAutoPlayMode)
                {
                    Singleton<AutoplayTerminal>.IfInstanceNotNull(autoplayTerminal => isInteractable = interactable && !autoplayTerminal.Active);
                }
                return isInteractable && coliller2D.enabled;
            }
            set
            {
                // The flag and the collider are kept in step, and any slave button follows.
                interactable = coliller2D.enabled = value;
                if (slaveButton != null)
                    slaveButton.Interactable = value;
            }
        }
    }
}
