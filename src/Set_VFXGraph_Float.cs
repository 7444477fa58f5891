/*
 * Writes a received or directly given float into a named exposed property of a VFX Graph effect,
 * then returns the base receiver's result.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class Set_VFXGraph_Float : Receiver_Generic
{
    //-----------------------------------------------------------------

    [SerializeField] private string parameter_Name;
    [SerializeField] private int parameter_Hash;
    public UnityEngine.VFX.VisualEffect graph;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Set(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    //-----------------------------------------------------------------

    public void Set(float value)
    {
        // The property is looked up by name on every call, so the name must match an exposed float
        // property on the graph.
        graph.SetFloat(parameter_Name, value);
    }
}
