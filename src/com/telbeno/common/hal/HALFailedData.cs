/*
 * Carries the keys of hardware that failed to configure and a reason.
 */
using System.Collections.Generic;

namespace com.telbeno.common.hal
{
    public class HALFailedData
    {
        public List<string> failedHardware;
        public string reason;
    }
}
