/*
 * A button whose hit area is its 2D collider rather than its image. The image stops taking
 * raycasts, and the collider's enabled flag follows interactability.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Collider2D))]
public sealed class ImageButtonCustomCollider : ImageButton
{
    private Collider2D coliller2D = null;

    protected override void Awake()
    {
        coliller2D = GetComponent<Collider2D>();
        base.Awake();
        img.raycastTarget = false;
        coliller2D.isTrigger = true;
    }

    public override bool Interactable
    {
        get
        {
            bool isInteractable = interactable;
            // During autoplay, if an AutoplayTerminal exists and is active, the button reports
            // itself non-interactable even when its own flag is set.
            if (disabledInAutoPlayMode)
            {
                Singleton<AutoplayTerminal>.IfInstanceNotNull(delegate(AutoplayTerminal autoplayTerminal)
				{
                    isInteractable = (interactable && !autoplayTerminal.Active);
                }, null);
            }
            return isInteractable && coliller2D.enabled;
        }
        set
        {
			coliller2D.enabled = (interactable = value);

            if (slaveButton != null)
            {
                slaveButton.Interactable = value;
            }
        }
    }
}
