/*
 * Pushes one Data_Generic to an array of receivers. Before_Sending may replace both the data and
 * the array, then each receiver's Receive is called in array order with this component as sender.
 * The results are ignored; data_Sent is recorded and After_Sending's result is returned. Because
 * it derives from Receiver_Generic, a sender can also receive.
 */
using UnityEngine;

[System.Serializable]
public class Sender_Generic : Receiver_Generic
{
    [Space(16)]
    public Receiver_Generic[] receivers;

    public Data_Generic data_Sent;

    public bool Send(Data_Generic data, Receiver_Generic[] receivers)
    {
        var sendingInfo = Before_Sending(data, receivers);

        int count = sendingInfo.receivers.Length;
        for (int i = 0; i < count; i++)
        {
            sendingInfo.receivers[i].Receive(this, sendingInfo.data);
        }

        data_Sent = sendingInfo.data;

        return After_Sending(sendingInfo.data, sendingInfo.receivers);
    }
    protected virtual (Data_Generic data, Receiver_Generic[] receivers) Before_Sending(Data_Generic data, Receiver_Generic[] receivers)
    {
        return (data, receivers);
    }
    protected virtual bool After_Sending(Data_Generic data, Receiver_Generic[] receivers)
    {
        return true;
    }
}
