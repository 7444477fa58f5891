/*
 * Reports each door's open state and whether it changed since the last call.
 */
using com.telbeno.common.hal;
using com.telbeno.common.model;

namespace com.telbeno.common.door {
    public interface IDoorsInput : HALInterface {
        bool changedSinceLastCall();

        bool isOpen(DoorType door);
    }

}
