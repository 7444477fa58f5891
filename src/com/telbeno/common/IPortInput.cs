/*
 * Reads input ports as bytes or single bits, writes output ports, and reads intrusion ports.
 */
using com.telbeno.common.hal;

public interface IPortInput : HALInterface
{
    int getNumberInputPorts();
    int getNumberWritePorts();
    byte readByte(int port);
    bool readBit(int port, int bit);

    void writeByte(int port, byte b);

    byte readIntrusionPorts();
}
