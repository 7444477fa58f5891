/*
 * A button whose interactable state also tracks its collider: reading needs both to be on, and
 * setting writes one value to the base state and to the collider's enabled flag.
 */
using _Core._Scripts.Utility;
using QuavoVia;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public sealed class Invisible3DButton : GenericButton
    {
        Collider collider;

        protected override void Awake()
        {
            base.Awake();
            // The Collider must be on the same object, or the Interactable accessors throw.
            collider = GetComponent<Collider>();
        }

        public override bool Interactable
        {
            get => base.Interactable && collider.enabled;
            set => base.Interactable = collider.enabled = value;
        }
    }
}
