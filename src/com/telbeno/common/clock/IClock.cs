/*
 * Device clock that can be read and set as a DateTime.
 */
using System;
using com.telbeno.common.hal;

namespace com.telbeno.common.clock {

    public interface IClock : HALInterface
    {
        void setCurrentDateTime(DateTime dt);
        DateTime getCurrentDatetime();
        
    }
}
