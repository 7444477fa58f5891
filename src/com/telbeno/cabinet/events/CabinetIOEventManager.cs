/*
 * Drains the inherited IO event queue and hands each event to a snapshot of the registered
 * callbacks. A SecurityException from a callback is logged and also marks secure storage as
 * corrupted; any other exception is only logged.
 */
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.cabinet.compliance;
using System;
using System.Collections.Generic;
using com.telbeno.common.storage;

namespace com.telbeno.cabinet.events
{
    public class CabinetIOEventManager : IOEventManager
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetIOEventManager));

        public override void ProcessEvents()
        {
            while (events.Count > 0)
            {
                IOEvent ioEvent;

                // A failed dequeue loops back to recheck the count.
                if (!events.TryDequeue(out ioEvent))
                    continue;

                // Copying the list lets callbacks register or unregister during dispatch; such
                // changes take effect from the next event on.
                List<Action<IOEvent>> eventCallbacksCopy = eventCallbacks.GetRange(0, eventCallbacks.Count);

                foreach (var callback in eventCallbacksCopy)
                {
                    try
                    {
                        callback(ioEvent);
                    }
                    catch (SecurityException exception)
                    {
                        logger.EXCEPTION(LogCategory.SECURE_STORAGE, exception, "SECURE STORAGE FAILED");
                        ComplianceChecks.markSecureStorageAsCorrupted("STORAGE INITIALIZATION", "Persistent Memory Not Compliant");
                    }
                    catch (Exception exception)
                    {
                        logger.EXCEPTION(LogCategory.EXCEPTION, exception);
                    }
                }
            }
        }
    }
}
