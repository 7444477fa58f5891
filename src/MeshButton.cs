/*
 * Mesh button clicked through its BoxCollider: Interactable also turns that collider on or off.
 * GetMaterialInstance returns the MeshRenderer's material, which Renderer.material makes an
 * instance owned by this renderer.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class MeshButton : WorldButtonBase
{
    [Header("MESH BUTTON")]
    [Space]
    [SerializeField]
    protected MeshRenderer rend;
    protected BoxCollider buttonCollider;

    public override bool Interactable
    {
        get
        {
            return base.Interactable && this.buttonCollider.enabled;
        }
        set
        {
            base.Interactable = this.buttonCollider.enabled = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.buttonCollider = GetComponent<BoxCollider>();
    }

    protected override Material GetMaterialInstance()
    {
        return rend.material;
    }
}
