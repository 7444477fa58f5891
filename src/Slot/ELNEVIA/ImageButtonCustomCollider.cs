/*
 * Image button whose hits come from its Collider2D instead of its image.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public sealed class ImageButtonCustomCollider : ImageButton
{
    private Collider2D coliller2D;

    protected override void Awake()
    {
        // Fetched before base.Awake, because the Interactable property reads the collider and may
        // be used during the base setup.
        coliller2D = GetComponent<Collider2D>();
        base.Awake();
        // Turning off the image raycast leaves the collider as the only hit target.
        img.raycastTarget = false;
        coliller2D.isTrigger = true;
    }

    public override bool Interactable
    {
        get
        {
            // Interactable only if the flag is set, the collider is enabled and, when the button
            // is disabled in autoplay, autoplay is not active.
            bool isInteractable = interactable;

            if (disabledInAutoPlayMode)
                Singleton<AutoplayTerminal>.IfInstanceNotNull(autoplayTerminal => isInteractable = interactable && !autoplayTerminal.Active);

            return isInteractable && coliller2D.enabled;
        }
        // Setting the property also enables or disables the collider, so a disabled button stops
        // receiving hits.
        set => interactable = coliller2D.enabled = value;
    }
}
