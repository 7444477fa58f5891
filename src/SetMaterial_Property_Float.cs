/*
 * Sets one float shader property on a Renderer's material, taken from received data, a direct call
 * or the stored default, and allows only one such component per object. Awake turns the property
 * name into a shader ID once, so the name must be set before Awake, and later changes to it have
 * no effect.
 */
using UnityEngine;

//-----------------------------------------------------------------

[DisallowMultipleComponent]
public class SetMaterial_Property_Float : Receiver_Generic
{
    public Renderer renderer;

    public float default_Value;
    public string property_Name;
    [ReadOnly, SerializeField] private int property_Hash;

    //-----------------------------------------------------------------

    public void Awake()
    {
        property_Hash = Shader.PropertyToID(property_Name);
    }

    //-----------------------------------------------------------------

    public void Set()
    {
        renderer.material.SetFloat(property_Hash, default_Value);
    }

    //-----------------------------------------------------------------

    public void Set(float value)
    {
        renderer.material.SetFloat(property_Hash, value);
    }

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        renderer.material.SetFloat(property_Hash, data.float_Value);

        // Returns true directly instead of the base receiver's result.
        return true;
    }
}
