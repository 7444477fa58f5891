/*
 * Invokes its UnityEvent and calls Receive on every receiver with its own data field, either when
 * triggeringKey is pressed or after the GroupOfEvents send hook runs.
 */
using UnityEngine;

public class FireEventOnKeyDown : GroupOfEvents
{
    public KeyCode triggeringKey = KeyCode.Space;

    public Data_Generic data;

    protected override bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        Send(data, receivers);
        return base.After_Receiving(sender, data);
    }
    protected override bool After_Sending(Data_Generic data, Receiver_Generic[] receivers)
    {
        Fire();
        return base.After_Sending(data, receivers);
    }

    void Update()
    {
        if (Input.GetKeyDown(triggeringKey))
        {
            Fire();
        }
    }

    public void Fire()
    {
        // Fire always sends the data field, not data that arrived through After_Receiving.
        events.Invoke(data);

        int receiverCount = receivers.Length;

        for (int i = 0; i < receiverCount; i++)
        {
            receivers[i].Receive(this, data);
        }
    }
}
