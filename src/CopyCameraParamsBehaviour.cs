/*
 * Copies all settings from m_From onto the target camera when Copy is called; the target starts as
 * this object's Camera and SetReference replaces it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public sealed class CopyCameraParamsBehaviour : MonoBehaviour, ISetReference<Camera>
{
    [SerializeField] private Camera m_From;

    private Camera m_Camera;
    
    private void Awake()
    {
        m_Camera = GetComponent<Camera>();
    }
    
    public void Copy()
    {
        if (m_Camera != null)
        {
            m_Camera.CopyFrom(m_From);
        }
    }

    public void SetReference(Camera value)
    {
        m_Camera = value;
    }
}
