/*
 * Long-polls the server for notifications and turns each one into a state-machine event, and for
 * some into a game event as well. configure() registers the poll URL and two callbacks with the
 * NetworkLongPoll base. Every successful response passes through handleSpecialCases, which drops
 * outdated drop notifications, and then each remaining notification is matched by its class_name,
 * deserialized and dispatched. A network failure is forwarded as POLL_NETWORK_FAILED carrying the
 * HttpError.
 */
using com.telbeno.cabinet.events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.telbeno.cabinet.fsm;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// A Unity component, as AddToScene shows, built on NetworkLongPoll, which carries out the
    /// polling.
    /// </summary>
    public class CabinetLongPoll : NetworkLongPoll
    {
        readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetLongPoll));

        public void configure()
        {
            // configure must be called after Cabinet.model.serverUrl holds a value, since the URL
            // is built from it once at this point.
            configurePollCallback(Cabinet.model.serverUrl.Value + "/async_poll/{session_token}", pollCallback, pollNetworkErrorCallback);
        }

        /// <summary>
        /// Each dispatched event receives a freshly generated Guid.
        /// </summary>
        private void pollNetworkErrorCallback(HttpError error)
        {
            Cabinet.FSM.DispatchEventInStates(
                CabinetStateEventType.POLL_NETWORK_FAILED,
                error,
                System.Guid.NewGuid());
        }

        private void pollCallback(LongPollResponse response)
        {
            // Responses with any other status are ignored here.
            if (response.resultStatus == Status.ok)
            {
                // Outdated START_DROP and COMPLETE_DROP notifications are removed before dispatch,
                // so only the latest drop notification reaches the state machine.
                var notifications = handleSpecialCases(response.answer);
                foreach (var notification in notifications)
                {
                    logger.INFO(LogCategory.POLLING, "RECEIVED NOTIFICATION ID: ", notification.id_notification, " - PAYLOAD: ", notification.payload);

                    // A failure on one notification is logged, and the remaining notifications are
                    // still processed.
                    try
                    {
                        // Class names not listed here fall through without any action beyond the
                        // log line above.
                        switch (notification.class_name)
                        {
                            case "com.telbeno.common.messages.nd.TerminalDisable":
                                TerminalDisableNotification terminalDisableNotification = JsonUtils.fromJson<TerminalDisableNotification>(notification.payload);
                                Cabinet.FSM.DispatchEventInStates(
                                    CabinetStateEventType.TERMINAL_DISABLE_NOTIFICATION,
                                    terminalDisableNotification,
                                    System.Guid.NewGuid());
                                // A terminal-disable notification also asks the game to exit
                                // operator mode, after the FSM event has been dispatched.
                                Cabinet.gameEvents.dispatch(GameEventType.CABINET_REQUEST_EXIT_OPERATOR, null);
                                break;
                            case "com.telbeno.common.messages.nd.GenericNotification":
                                GenericNotification genericNotification = JsonUtils.fromJson<GenericNotification>(notification.payload);
                                Cabinet.FSM.DispatchEventInStates(
                                    CabinetStateEventType.GENERIC_NOTIFICATION,
                                    genericNotification,
                                    System.Guid.NewGuid());

                                // Only these three generic notification kinds also trigger the
                                // operator-exit request. All other kinds reach the FSM only.
                                if (genericNotification.nameEnum == GenericNotificationType.START_DROP ||
                                    genericNotification.nameEnum == GenericNotificationType.FORCE_LOGOUT ||
                                    genericNotification.nameEnum == GenericNotificationType.QUARTER_OPENING
                                    )
                                {
                                    Cabinet.gameEvents.dispatch(GameEventType.CABINET_REQUEST_EXIT_OPERATOR, null);
                                }
                                break;
                            case "com.telbeno.common.messages.nd.RequestSoftwareCommand":
                            case "com.telbeno.common.messages.nd.SoftwareCommand":
                                // While logs are being sent, software commands are dropped, and
                                // they are not queued for later.
                                if(Cabinet.model.isSendingLogs)
                                {
                                    logger.INFO(LogCategory.POLLING, "Cant handle software comammand while system is sending logs");
                                    break;
                                }
                                // Both command class names are deserialized into the same
                                // RequestSoftwareCommandNotification type.
                                RequestSoftwareCommandNotification requestSoftwareCommandNotification = JsonUtils.fromJson<RequestSoftwareCommandNotification>(notification.payload);
                                Cabinet.FSM.DispatchEventInStates(
                                    CabinetStateEventType.REQUEST_SOFTWARE_COMMAND_NOTIFICATION,
                                    requestSoftwareCommandNotification,
                                    System.Guid.NewGuid());
                                break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Deserialization errors and exceptions raised during dispatch both land
                        // here.
                        logger.EXCEPTION(LogCategory.NOTIFICATIONS, ex);
                        logger.ERROR(LogCategory.NOTIFICATIONS, "Failed to deserialize notification, will ignore it.");
                    }
                }
            }
        }

        /// <summary>
        /// When both START_DROP and COMPLETE_DROP appear, every drop notification before the last
        /// one of either kind is removed. If deserialization fails, the input is returned
        /// unchanged.
        /// </summary>
        private Notification[] handleSpecialCases(Notification[] notifications)
        {
            var hasStartDrop = false;
            var hasCompleteDrop = false;
            int completeDropIndex = -1;
            try
            {
                // A single pass records whether each kind is present. completeDropIndex ends up at
                // whichever drop notification comes last, START_DROP or COMPLETE_DROP.
                for (int i = 0; i < notifications.Length; i++)
                {
                    var notification = notifications[i];
                    if (notification.class_name == "com.telbeno.common.messages.nd.GenericNotification")
                    {
                        var genericNotification = JsonUtils.fromJson<GenericNotification>(notification.payload);
                        if (genericNotification.nameEnum == GenericNotificationType.START_DROP)
                        {
                            hasStartDrop = true;
                            completeDropIndex = i;
                        }
                        else if (genericNotification.nameEnum == GenericNotificationType.COMPLETE_DROP)
                        {
                            hasCompleteDrop = true;
                            completeDropIndex = i;
                        }
                    }
                }

                // With only one kind present, nothing is removed.
                if (hasStartDrop && hasCompleteDrop)
                {
                    logger.INFO(LogCategory.POLLING, "DISCARDING OUTDATED NOTIFICATIONS");
                    List<Notification> notificationsList = notifications.ToList();
                    // Walks backwards from just before the last drop notification. For example,
                    // [START_DROP, X, COMPLETE_DROP] gives index 2, so items 1 and 0 are checked,
                    // and the result is [X, COMPLETE_DROP].
                    for (int i = completeDropIndex - 1; i > -1; i--)
                    {
                        var notification = notificationsList[i];
                        if (notification.class_name == "com.telbeno.common.messages.nd.GenericNotification")
                        {
                            var genericNotification = JsonUtils.fromJson<GenericNotification>(notification.payload);
                            if (genericNotification.nameEnum == GenericNotificationType.START_DROP)
                            {
                                // Removing while walking backwards only shifts items at higher
                                // indexes, which have already been visited.
                                notificationsList.Remove(notification);
                            }
                            else if (genericNotification.nameEnum == GenericNotificationType.COMPLETE_DROP)
                            {
                                notificationsList.Remove(notification);
                            }
                        }
                    }
                    // The surviving notifications keep their original relative order.
                    return notificationsList.ToArray();
                }
            }
            catch (System.Exception ex)
            {
                logger.EXCEPTION(LogCategory.POLLING, ex, "EXCEPTION WHILE DISCARDING OUTDATED NOTIFICATIONS");
            }

            // Reached when not both drop kinds are present or when the filtering throws.
            return notifications;
        }

        /// <summary>
        /// Creates a GameObject named "NetworkPoll", optionally parented, and attaches this
        /// component. configure() still has to be called before polling.
        /// </summary>
        public static CabinetLongPoll AddToScene(Transform parent = null)
        {
            GameObject gObj = new GameObject("NetworkPoll");
            // A null parent leaves the object at the scene root.
            gObj.transform.SetParent(parent);
            return gObj.AddComponent<CabinetLongPoll>();
        }
    }
}
