/*
 * Port device held in memory and driven by config. initialize splits the configured ports into
 * input and output lists by their input flag. Reads look up an input port by index and return its
 * stored byte. Writes store the byte in an output port and append a line to port-output.txt;
 * nothing touches hardware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.telbeno.common.hal;

namespace com.telbeno.common.io
{
    public class MockPort: IPortInput
    {
        public class MockPortConfig
        {
            public class MockPortInfo
            {
                public int index;
                public byte currentState;
                public byte lastState;
                public bool input;
            }
    
            public MockPortInfo[] ports;
        }

        private IOEventManager eventManager;
        private MockPortConfig _config;
        private List<MockPortConfig.MockPortInfo> inputPorts = new List<MockPortConfig.MockPortInfo>();
        private List<MockPortConfig.MockPortInfo> outputPorts = new List<MockPortConfig.MockPortInfo>();

        public Type configClass => typeof(MockPortConfig);
        public object selectedConfigItem => _config;
        
        public void initialize(IOEventManager eventManager, object cfg)
        {
            this.eventManager = eventManager;
            _config = (MockPortConfig)cfg;
            foreach (var port in _config.ports)
            {
                if (port.input)
                {
                    inputPorts.Add(port);
                    // readByte returns this port's own configured currentState, which is also
                    // copied into lastState: currentState 5 and lastState 0 both become 5. With
                    // duplicate input indexes, the later port gets the earlier port's value.
                    port.currentState = port.lastState = readByte(port.index); // init input ports
                }
                else
                {
                    outputPorts.Add(port);
                }
            }
        }

        public byte readByte(int port)
        {
            // Throws InvalidOperationException for an index with no input port, including indexes
            // of output ports.
            return inputPorts.First(p => p.index == port).currentState;
        }

        public bool readBit(int port, int bit)
        {
            return HalUtils.isBitOn(readByte(port), bit);
        }

        public void writeByte(int port, byte b)
        {
            // Writing to an input index or an unknown index throws.
            var chosenPort = outputPorts.First(cp => cp.index == port);
            chosenPort.currentState = chosenPort.lastState = b;
            // For debugging purpose
            using (System.IO.StreamWriter file = new System.IO.StreamWriter("port-output.txt", true))
            {
                file.WriteLine("received by the port " + port + " " + b);
            }
        }

        public int getNumberInputPorts()
        {
            return inputPorts.Count;
        }

        public int getNumberWritePorts()
        {
            return outputPorts.Count;
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
        }

        public byte readIntrusionPorts()
        {
            // Fixed value, independent of config.
            return 0xF2;
        }

        public bool isAttached => true;
        public void attach()
        {
        }
    }
}
