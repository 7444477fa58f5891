/*
 * Sets Unity's global time scale from a received float or a direct Set call. This affects every
 * system that uses scaled time: 0.5 halves their speed and 0 pauses them.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class Set_Timescale : Receiver_Generic
{
    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Set(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    //-----------------------------------------------------------------

    public void Set(float scale)
    {
        Time.timeScale = scale;
    }
}
