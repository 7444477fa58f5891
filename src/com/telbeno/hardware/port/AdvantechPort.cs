/*
 * Implements the generic port contract for the Advantech card by forwarding each operation to the
 * static native calls in AdvantechPortWrapper. The base class's polling thread drives
 * updateInputPortsState, and readByte and writeByte turn native error codes into exceptions. The
 * config class is empty because this port needs no settings.
 */
using System;
using com.telbeno.common.io;
using UnityEngine;

namespace com.telbeno.hardware.port
{
    public class AdvantechPort : BasePort<AdvantechPort.AdvantechPortConfig>
    {
        public override void initialize(IOEventManager eventManager, object cfg)
        {
            base.initialize(eventManager, cfg);
        }

        public override byte readIntrusionPorts()
        {
            // Convert.ToByte throws OverflowException if the native bitmask falls outside 0 to
            // 255.
            return Convert.ToByte(AdvantechPortWrapper.dpci_id_intrusionstatus());
        }
        
        public override int getNumberInputPorts()
        {
            // Passes 1 for irq_capable. The count returned sets the size of the PortInfo array
            // built by createInputPortInfos.
            return AdvantechPortWrapper.dpci_io_numiports(1);
        }

        public override int getNumberWritePorts()
        {
            return AdvantechPortWrapper.dpci_io_numoports();
        }

        public override void writeByte(int port, byte b)
        {
            // A write counts as failed only when the native call returns exactly -1.
            if (AdvantechPortWrapper.dpci_io_write_port(port, b) == -1)
            {
                throw new Exception("failing to write byte to port " + port);
            }
        }

        public override unsafe byte readByte(int port)
        {
            byte data = 0;
            // The native call fills data through the pointer, and any negative code raises an
            // exception.
            if (AdvantechPortWrapper.dpci_io_read_port(port, &data) < 0)
            {
                throw new Exception("problem reading port " + port);
            }

            return data;
        }

        public override void updateInputPortsState(PortInfo[] portInfos)
        {
            // The wrapper reads ports by array index, so portInfos[i] always tracks port i.
            AdvantechPortWrapper.updateInputPortsState(portInfos);
        }

        public class AdvantechPortConfig
        {
        }
    }
}
