/*
 * Touch bar that can be switched on or off and queried.
 */
using com.telbeno.common.hal;

namespace com.telbeno.common.touchbar {
    public interface ITouchBar : HALInterface {
        void enable(bool value);

        bool isEnabled();
    }
}
