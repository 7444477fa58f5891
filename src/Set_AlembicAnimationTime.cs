/*
 * Scrubs an Alembic stream player to a given time, taken either from a received float or from a
 * direct Set call.
 */
using UnityEngine;
using UnityEngine.Formats.Alembic.Importer;

//-----------------------------------------------------------------

public class Set_AlembicAnimationTime : Receiver_Generic
{
    //-----------------------------------------------------------------

    public AlembicStreamPlayer player;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        player.CurrentTime = data.float_Value;

        // Reports the data as handled every time, without asking the base receiver.
        return true;
    }

    //-----------------------------------------------------------------

    public void Set(float time)
    {
        player.CurrentTime = time;
    }
}
