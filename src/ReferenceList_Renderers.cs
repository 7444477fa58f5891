/*
 * Switches a serialized set of renderers on or off together, hiding or showing them without
 * deactivating their game objects.
 */
using UnityEngine;

public class ReferenceList_Renderers : MonoBehaviour
{
    #region Variables

    public Renderer[] renderers;

    #endregion

    public void Toggle_On()
    {
        var count = renderers.Length;
        for (int i = 0; i < count; i++)
        {
            renderers[i].enabled = true;
        }
    }

    public void Toggle_Off()
    {
        var count = renderers.Length;
        for (int i = 0; i < count; i++)
        {
            renderers[i].enabled = false;
        }
    }
}
