/*
 * Copies the source renderer's material array onto every target renderer when Share is called, and
 * records how many targets were updated so the count shows in the Inspector.
 */
using NaughtyAttributes;
using UnityEngine;

//-----------------------------------------------------------------

public class Share_InstancedMaterials : MonoBehaviour
{
    //-----------------------------------------------------------------

    [SerializeField, ReadOnly] private int _renderers_Amount;
    public int renderers_Amount
    {
        get
        {
            return _renderers_Amount;
        }
    }

    public Renderer source_Renderer;

    [Space(16F)]
    public Renderer[] target_Renderers;

    //-----------------------------------------------------------------

    public void Share()
    {
        _renderers_Amount = target_Renderers.Length;

        for (int i = 0; i < _renderers_Amount; i++)
        {
            // The source's materials getter returns its per-renderer material instances, so every
            // target ends up using those same instances.
            target_Renderers[i].materials = source_Renderer.materials;
        }
    }
}
