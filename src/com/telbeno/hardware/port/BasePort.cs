/*
 * Base class for digital IO boards. Subclasses supply raw port access and a bulk state refresh,
 * and this class owns a background polling thread. After initialize has stored the event manager,
 * attach starts the thread. Every 50 ms it refreshes the PortInfo array and dispatches an
 * INPUT_CHANGED event for each port whose state differs from the previous pass. readBit answers
 * from that polled snapshot, not from the hardware, and detach stops the loop by clearing the
 * running flag.
 */
using System;
using System.Threading;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using UnityEngine.Profiling;

namespace com.telbeno.hardware.port
{
    /// <summary>
    /// generic IO ports
    /// </summary>
    public abstract class BasePort<T> : IPortInput, HALInterface
    {
        public abstract void updateInputPortsState(PortInfo[] portInfos);

        public PortInfo[] createInputPortInfos()
        {
            // The array length comes from the subclass's port count, and each entry is built with
            // its port index.
            PortInfo[] inputPorts = new PortInfo[getNumberInputPorts()];

            for (int i = 0; i < inputPorts.Length; i++)
            {
                inputPorts[i] = new PortInfo(i);
            }

            return inputPorts;
        }

        public abstract byte readIntrusionPorts();

        public abstract int getNumberInputPorts();
        public abstract int getNumberWritePorts();

        public abstract void writeByte(int port, byte b);
        public abstract byte readByte(int port);

        /// <summary>
        /// The polling loop reads this flag. detach clears it, and attach clears it before it
        /// restarts the thread.
        /// </summary>
        private bool running = true;

        private IOEventManager eventManager;
        private Thread thread;
        private PortInfo[] inputPorts;


        public Type configClass => typeof(T);
        public object selectedConfigItem { get; private set; }

        public virtual void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
            this.eventManager = eventManager;
        }

        private void InputChecker()
        {
            CustomSampler sampler = CustomSampler.Create("Base Port", false);
            // This first refresh seeds currentState with real readings, so the first loop pass
            // compares hardware against hardware. Without it, every port whose state differs from
            // the initial PortInfo value would raise an event at startup.
            updateInputPortsState(inputPorts);
            while (running)
            {
                updateInputPortsState(inputPorts);
                for (int i = 0; i < inputPorts.Length; i++)
                {
                    PortInfo current = inputPorts[i];
                    if (current.previousState != current.currentState)
                    {
                        // Each event gets its own PortInfo, so the values it carries stay fixed
                        // while inputPorts keeps being refreshed.
                        PortInfo sent = new PortInfo(i);
                        sent.currentState = current.currentState;
                        sent.previousState = current.previousState;
                        eventManager.dispatch(new IOEvent(IOEventType.INPUT_CHANGED, sent));
                    }
                }


                // A change that reverts between two reads 50 ms apart produces no event.
                Thread.Sleep(50); //performance
            }
            Profiler.EndThreadProfiling();
        }

        public bool readBit(int port, int bit)
        {
            // Returns the last polled state, which can be up to one poll interval old. inputPorts
            // is null until attach runs.
            return HalUtils.isBitOn(inputPorts[port].currentState, bit);
        }

        public void reset()
        {
        }

        public void detach(bool waitForDispose = false)
        {
            // Returns at once, and the thread exits after it finishes its current pass and sleep.
            running = false;
        }

        public bool isAttached => true;

        public void attach()
        {
            // Any live poller is stopped and joined first, so two threads never share inputPorts.
            // The port array is then rebuilt, and the port count is read again.
            if (thread != null && thread.IsAlive)
            {
                running = false;
                thread.Join();
            }
            running = true;
            inputPorts = createInputPortInfos();
            thread = new Thread(InputChecker);
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
