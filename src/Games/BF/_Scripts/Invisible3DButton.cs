/*
 * Button whose interactable state also depends on its Collider: the getter needs both the base
 * flag and an enabled collider, and the setter writes the same value to both.
 */
using UnityEngine;

namespace Games.BF._Scripts
{
    public sealed class Invisible3DButton : GenericButton
    {
        private Collider collider;

        protected override void Awake()
        {
            base.Awake();
            // Needs a Collider on the same object; it is looked up once here.
            collider = GetComponent<Collider>();
        }

        public override bool Interactable {
            get => base.Interactable && collider.enabled;
            set => base.Interactable = collider.enabled = value;
        } 
    }
}
