/*
 * Shows in the Inspector, each frame, whether the renderer's material has the named property and,
 * if it does, its float value.
 */
using UnityEngine;

public class MaterialPropertyDebugger : MonoBehaviour
{
    [SerializeField] private Renderer render;
    [SerializeField] private string propertyName;
    [SerializeField] private float readValue;
    [SerializeField]  private bool propertyExists;

    void Reset()
    {
        render = GetComponentInChildren<Renderer>();
    }

    void Update()
    {
        propertyExists = render.material.HasProperty(propertyName);
        // readValue keeps its last value while the property is missing.
        if (propertyExists) readValue = render.material.GetFloat(propertyName);
    }
}
