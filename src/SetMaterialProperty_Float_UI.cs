/*
 * Sets one float shader property on a UI Image's material, taken from received data, a direct call
 * or the stored default value. Awake turns the property name into a shader ID once, so the name
 * must be set before Awake runs, and later changes to the name have no effect.
 */
using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------

public class SetMaterialProperty_Float_UI : Receiver_Generic
{
    public Image renderer;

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

        // Returns true directly and does not call the base receiver.
        return true;
    }
}
