/*
 * Door input whose intrusion byte comes from QuixantPortWrapper, which is initialized before the
 * base class reads the door configuration.
 */
using com.telbeno.common.io;
using com.telbeno.hardware.port;

namespace com.telbeno.hardware.door
{
    public class QuixantDoorInput : BaseDoorInput
    {
        public override void initialize(IOEventManager eventManager, object cfg)
        {
            QuixantPortWrapper.initialize();
            base.initialize(eventManager, cfg);
        }

        public override byte readIntrusionPorts()
        {
            return QuixantPortWrapper.readIntrusionPort();
        }
    }
}
