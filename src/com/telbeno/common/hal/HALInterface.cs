/*
 * Lifecycle shared by hardware devices: initialize with an event manager and a config object of
 * type configClass, then attach, reset or detach. Serial devices add a capture port and a debug
 * callback.
 */
using com.telbeno.common.io;
using System;

namespace com.telbeno.common.hal {
    public interface HALInterface
    {
        Type configClass { get; }

        object selectedConfigItem { get; }

        void initialize(IOEventManager eventManager, object configs);

        void attach();
        bool isAttached { get; }

        void reset();

        void detach(bool waitForDispose = false);
    }


    public interface HALSerialInterface : HALInterface
    {
        string capturePort { get; }
        void setDebugStatusCallback(Action<String> action);
    }

}
