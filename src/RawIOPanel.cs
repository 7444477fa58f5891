/*
 * Mirrors digital input ports as rows of eight on/off labels. Awake maps the four serialized label
 * arrays into inputPorts, reads the current byte of every input port the HAL reports, then
 * registers for IO events. Each PORT_CHANGED event redraws only the port it names, and the
 * callback is unregistered on destroy.
 */
using com.telbeno.cabinet;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.hardware;
using UnityEngine;

public class RawIOPanel : OperatorPanel
{
    /// <summary>
    /// Indexed by port number and then by bit, so each serialized array needs at least eight
    /// labels.
    /// </summary>
    LabelOnOff[][] inputPorts = new LabelOnOff[4][];
    [SerializeField]
    LabelOnOff[] port0;
    [SerializeField]
    LabelOnOff[] port1;
    [SerializeField]
    LabelOnOff[] port2;
    [SerializeField]
    LabelOnOff[] port3;

    private void Awake()
    {
        inputPorts[0] = port0;
        inputPorts[1] = port1;
        inputPorts[2] = port2;
        inputPorts[3] = port3;
        updatePortInputs();
        Cabinet.ioEvents.registerCallback(OnIOEvent);
    }

    private void OnDestroy()
    {
        Cabinet.ioEvents.unregisterCallback(OnIOEvent);
    }

    public void updatePortInputs()
    {
        // The loop expects the HAL to report at most four input ports.
        SimpleCabinetHAL hal = Cabinet.HAL;
        for (int portIndex = 0; portIndex < hal.ports.getNumberInputPorts(); portIndex++)
        {
            LabelOnOff[] portLabels = inputPorts[portIndex];
            byte inputValue = hal.ports.readByte(portIndex);
            for (int bitIndex = 0; bitIndex < 8; bitIndex++)
            {
                portLabels[bitIndex].isON = HalUtils.isBitOn(inputValue, bitIndex);
            }
        }
    }

    public void updatePort(PortInfo portInfo)
    {
        for (int bitIndex = 0; bitIndex < 8; bitIndex++)
        {
            // portNumber must be 0 to 3, or the lookup goes out of range.
            inputPorts[portInfo.portNumber][bitIndex].isON = HalUtils.isBitOn(portInfo.currentState, bitIndex);
        }
    }

    private void OnIOEvent(IOEvent obj)
    {
        if (obj.EventType == IOEventType.PORT_CHANGED)
        {
            PortInfo newPortInfo = (PortInfo)obj.Data;
            updatePort(newPortInfo);
        }
    }
}
