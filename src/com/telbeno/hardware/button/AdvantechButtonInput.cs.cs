/*
 * Advantech button input: BaseButtonInput's port reads and lamp writes are routed to
 * AdvantechPortWrapper, and initialize only forwards to the base class.
 */
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.button
{
    public class AdvantechButtonInput : BaseButtonInput
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(AdvantechButtonInput));

        public AdvantechButtonInput()
        {
        }


        public override void initialize(IOEventManager eventManager, object cfg)
        {
            base.initialize(eventManager, cfg);
        }


        /// <summary>
        /// The port index comes from the base class, which scans input ports 0-3 and writes lamp
        /// bytes to the configured output ports.
        /// </summary>
        protected override byte readInputByte(int port)
        {
            return AdvantechPortWrapper.readByte(port);
        }


        protected override void writeOuputPort(int port, byte data)
        {
            AdvantechPortWrapper.writeByte(port, data);
        }
    }
}
