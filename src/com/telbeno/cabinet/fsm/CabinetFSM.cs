/*
 * Cabinet-level state machine component that lives on its own GameObject and wraps the base event
 * processing so that exceptions from state handlers don't escape. A SecurityException is treated
 * as corrupted secure storage and sends the cabinet to the invalid state through ComplianceChecks.
 * Any other exception is only logged, and processing resumes on the next call.
 */
using System;
using com.telbeno.cabinet.compliance;
using com.telbeno.cabinet.events;
using com.telbeno.common.fsm;
using com.telbeno.common.log;
using com.telbeno.common.storage;
using com.telbeno.utils;
using UnityEngine;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetFSM : FSM<CabinetState, CabinetStateEvent>
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetFSM));

        public static CabinetFSM AddToScene(Transform parent = null)
        {
            GameObject gameObject = new GameObject("AppFSM");
            gameObject.transform.SetParent(parent);
            return gameObject.AddComponent<CabinetFSM>();
        }

        public void DispatchEventInStates(CabinetStateEventType type, object data, Guid id)
        {
            // Wraps the type, data and id in one CabinetStateEvent, which DispatchInAllStates then
            // delivers.
            DispatchInAllStates(new CabinetStateEvent(type, data, id));
        }

        public override void processEvents()
        {
            try
            {
                base.processEvents();
            }
            catch (SecurityException ex)
            {
                logger.EXCEPTION(LogCategory.STORAGE, ex);
                // The reason string goes into the secure storage error, and the default screen
                // message is shown.
                ComplianceChecks.markSecureStorageAsCorrupted("STORAGE INITIALIZATION");
            }
            catch (Exception e)
            {
                logger.EXCEPTION(LogCategory.CORE, e);
            }
        }
    }
}
