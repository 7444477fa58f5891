/*
 * Adapts a UI Button to IInteractableElement. Interact invokes the Button's onClick listeners
 * directly, without the Button's own interactable check.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class IInteractableButtonStrap : MonoBehaviour, IInteractableElement
{
    private Button attachedButton;

    private void Awake()
    {
        this.attachedButton = GetComponent<Button>();
    }

    public void Interact()
    {
        attachedButton.onClick.Invoke();
    }
}
