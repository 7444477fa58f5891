/*
 * Base component for taking data from a Sender_Generic. Receive runs Before_Receiving, which may
 * replace the sender or the data, stores the result in the public fields, and returns
 * After_Receiving's answer. Subclasses override those two hooks.
 */
using UnityEngine;

[System.Serializable]
public abstract class Receiver_Generic : MonoBehaviour
{
    public Sender_Generic data_Sender;
    public Data_Generic data_Received;

    public bool Receive(Sender_Generic sender, Data_Generic data)
    {
        var receivingInfo = Before_Receiving(sender, data);

        data_Sender = receivingInfo.sender;
        data_Received = receivingInfo.data;

        return After_Receiving(receivingInfo.sender, receivingInfo.data);
    }
    protected virtual (Sender_Generic sender, Data_Generic data) Before_Receiving(Sender_Generic sender, Data_Generic data)
    {
        return (sender, data);
    }
    protected virtual bool After_Receiving(Sender_Generic sender, Data_Generic data)
    {
        return true;
    }
}
