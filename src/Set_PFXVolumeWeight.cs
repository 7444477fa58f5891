/*
 * Sets the blend weight of a rendering Volume from a received float, then returns the base
 * receiver's result. Set is private, so the weight changes only when data is received.
 */
using UnityEngine;
using UnityEngine.Rendering;

//-----------------------------------------------------------------

public class Set_PFXVolumeWeight : Receiver_Generic
{
    //-----------------------------------------------------------------

    public Volume volume;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Set(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    //-----------------------------------------------------------------

    private void Set(float weight)
    {
        volume.weight = weight;
    }
}
