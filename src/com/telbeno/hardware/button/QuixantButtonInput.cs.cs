/*
 * Quixant button input: BaseButtonInput's port reads and lamp writes are routed to
 * QuixantPortWrapper.
 */
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.button
{
    public class QuixantButtonInput : BaseButtonInput
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(QuixantButtonInput));

        public QuixantButtonInput()
        {
        }


        public override void initialize(IOEventManager eventManager, object cfg)
        {
            // The wrapper is initialized before base.initialize, because that call already reads
            // the input ports through readInputByte.
            QuixantPortWrapper.initialize();
            base.initialize(eventManager, cfg);
        }


        protected override byte readInputByte(int port)
        {
            return QuixantPortWrapper.readByte(port);
        }


        protected override void writeOuputPort(int port, byte data)
        {
            QuixantPortWrapper.writeByte(port, data);
        }
    }
}
