/*
 * Pairs a hardware event kind with the time it happened, as a plain data holder.
 */
using System;

namespace com.telbeno.common.events
{
    public class HardwareEvent
    {
        public enum HardwareEventType
        {
            RESET_POWERDOWN,
            RESET_POWERUP,
            IDLP_RESET,
            TAMPER_DETECTED
        }

        public HardwareEventType eventType;
        public DateTime eventTime;

        public HardwareEvent(HardwareEventType eventType, DateTime eventTime)
        {
            this.eventType = eventType;
            this.eventTime = eventTime;
        }

        public override string ToString()
        {
            // Renders as kind and time, for example "RESET_POWERUP - " followed by the time in the
            // current culture's default format.
            return string.Format("{0} - {1}", eventType, eventTime);
        }
    }
}
