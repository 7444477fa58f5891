/*
 * Invisible button whose interactability is tied to the Collider on the same object. Setting the
 * value switches the collider on or off, and the button reads as interactable only when both the
 * base flag and the collider are enabled.
 */
using UnityEngine;

namespace ELNEVIA
{
    public sealed class Invisible3DButton: GenericButton
    {
        private Collider collider;

        protected override void Awake()
        {
            base.Awake();
            collider = GetComponent<Collider>();
        }

        public override bool Interactable
        {
            get => base.Interactable && collider.enabled;
            set => base.Interactable = collider.enabled = value;     
        }
    }
}
