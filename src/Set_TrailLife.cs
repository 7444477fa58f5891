/*
 * Sets how many seconds each point of a trail renderer lasts, from a received float or a direct
 * Set call. The receive path then returns the base receiver's result.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class Set_TrailLife : Receiver_Generic
{
    //-----------------------------------------------------------------

    public TrailRenderer trail;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Set(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    //-----------------------------------------------------------------

    public void Set(float value)
    {
        trail.time = value;
    }
}
