/*
 * Base for button animation components: it caches the GenericButton on the same object in Awake,
 * so overrides of Awake must call the base.
 */
using com.telbeno.cabinet.context;
using UnityEngine;

[RequireComponent(typeof(GenericButton))]
public abstract class ButtonAnimationBase : MonoBehaviour
{
    protected GenericButton button;

    protected virtual void Awake()
    {
        this.button = GetComponent<GenericButton>();
    }
}
