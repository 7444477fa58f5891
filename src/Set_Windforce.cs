/*
 * Sets a wind zone's main wind strength from a received float and reports the data as handled
 * without calling the base receiver.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class Set_Windforce : Receiver_Generic
{
    //-----------------------------------------------------------------

    public WindZone windZone;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        windZone.windMain = data.float_Value;

        return true;
    }
}
