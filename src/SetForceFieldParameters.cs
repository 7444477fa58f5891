/*
 * Takes a received float through the shared receiver pipeline and writes it to a particle force
 * field's end range. It then returns the base receiver's result.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class SetForceFieldParameters : Receiver_Generic
{
    //-----------------------------------------------------------------

    [SerializeField] private ParticleSystemForceField forceField;

    //-----------------------------------------------------------------

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        SetRange(data.float_Value);

        return base.After_Receiving(sender, data);
    }

    //-----------------------------------------------------------------

    public void SetRange(float range)
    {
        // SetRange can also be called directly, without a sender.
        forceField.endRange = range;
    }
}
