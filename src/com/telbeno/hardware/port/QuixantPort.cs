/*
 * Connects the generic port base to Quixant GPIO, with a fixed four input and four output ports.
 * All IO goes through QuixantPortWrapper, which makes driver calls under quixantGlobalLock.
 * initialize must run before attach: it initializes the device once through the wrapper and
 * configures debouncing.
 */
using com.telbeno.common.io;
using Quixant.LibQxt.GPIOComponent;

namespace com.telbeno.hardware.port
{
    public class QuixantPort : BasePort<QuixantPort.QuixantPortConfig>
    {
        public override void initialize(IOEventManager eventManager, object cfg)
        {
            base.initialize(eventManager, cfg);

            QuixantPortWrapper.initialize();
            // Debounce setup takes the shared lock, so it cannot interleave with polling reads or
            // storage calls.
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                // Debounce is configured for ports 0 to 3, matching the four ports that
                // getNumberInputPorts reports.
                GPIO.qxt_debounce_setup(0, 0xFF);
                GPIO.qxt_debounce_setup(1, 0xFF);
                GPIO.qxt_debounce_setup(2, 0xFF);
                GPIO.qxt_debounce_setup(3, 0xFF);

                GPIO.qxt_debounce_setResolution(11);
            }
        }

        public override int getNumberInputPorts()
        {
            // This is a fixed count and is not queried from the device.
            return 4;
        }

        public override int getNumberWritePorts()
        {
            return 4;
        }

        public override void writeByte(int port, byte b)
        {
            QuixantPortWrapper.writeByte(port, b);
        }

        public override byte readByte(int port)
        {
            return QuixantPortWrapper.readByte(port);
        }

        public override byte readIntrusionPorts()
        {
            return QuixantPortWrapper.readIntrusionPort();
        }

        public override void updateInputPortsState(PortInfo[] portInfos)
        {
            QuixantPortWrapper.updateInputPortsState(portInfos);
        }

        public class QuixantPortConfig
        {
        }
    }
}
