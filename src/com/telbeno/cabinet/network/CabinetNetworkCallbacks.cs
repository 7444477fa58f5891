/*
 * Turns server replies for the cabinet's network routes into state-machine and game events.
 * configure binds each route constant to one handler on the shared NetworkManager, so it has to
 * run before replies arrive. Most handlers walk the same ladder: a reply that never arrived, a
 * reply whose HTTP code is not 200, a decoded body whose status is not ok, and success. On success
 * a handler may first write the answer into Cabinet.model and then dispatch a success event tagged
 * with the request id. Most events go to the state machine through DispatchEventInStates, while
 * lobby, game information, Pix install and Pix withdraw results go mainly to Cabinet.gameEvents.
 * Two pieces of state span calls: the unauthorized-attempt map for enroll and activate, and the
 * one-shot deadlock retry flag shared by both ticket-consume handlers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.events;
using com.telbeno.common.clock;
using com.telbeno.common.network;
using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;


using com.telbeno.common.log;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Every handler reads the RequestResponse the manager hands it. The request id from
    /// requestResponse.request.id is passed on with every event it dispatches, so listeners can
    /// match a result to the call that produced it.
    /// </summary>
    public class CabinetNetworkCallbacks
    {
        /// <summary>
        /// Only exactly 200 counts as success. Any other code, including other 2xx codes such as
        /// 204, takes a handler's HTTP-error branch.
        /// </summary>
        private const long HTTP_OK = 200;

        private readonly global::com.telbeno.common.log.ILog logger = global::com.telbeno.common.log.LoggerFactory.getLogger(typeof(CabinetNetworkCallbacks));

        /// <summary>
        /// Used for two things: registering route handlers in configure, and resending a
        /// ticket-consume request after a deadlock reply.
        /// </summary>
        private global::com.telbeno.common.network.NetworkManager networkManager;

        /// <summary>
        /// Keyed by call name ("ENROLL" or "ACTIVATE"). A true value means a refusal for that call
        /// has already been written to the audit log and no success has cleared it since.
        /// </summary>
        Dictionary<string, bool> unauthorizedMap = new Dictionary<string, bool>();

        /// <summary>
        /// Shared by consumeTicketCallback and pixConsumeTicketCallback. It is true after a
        /// deadlock resend, so a further deadlock reply is reported as a failure instead of being
        /// resent again. Only a successful consume on either route sets it back to false.
        /// </summary>
        bool retriedConsumeTicket = false;

        public CabinetNetworkCallbacks(global::com.telbeno.common.network.NetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }

        /// <summary>
        /// Binds each route constant to its handler. CONSUME_TICKET_ROUTE and
        /// CONSUME_TICKET_ID_ROUTE are both bound to consumeTicketCallback, so the two routes share
        /// decoding, meter updates and the deadlock retry flag.
        /// </summary>
        public void configure()
        {
            networkManager.configureRouteCallback(CabinetNetwork.ENROLL_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(enrollCallback));
            networkManager.configureRouteCallback(CabinetNetwork.UNENROLL_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(unenrollCallback));
            networkManager.configureRouteCallback(CabinetNetwork.ACTIVATE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(activateCallback));
            networkManager.configureRouteCallback(CabinetNetwork.KEEP_ALIVE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(keepaliveCallback));
            networkManager.configureRouteCallback(CabinetNetwork.SET_STATUS_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(setStatusCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GET_TERM_DISABLE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(getTermDisableCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GET_SITE_CONFIG_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(getSiteConfigCallback));
            networkManager.configureRouteCallback(CabinetNetwork.BILL_INSERTED_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(billInsertedCallback));
            networkManager.configureRouteCallback(CabinetNetwork.BILL_STACKED_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(billStackedCallback));
            networkManager.configureRouteCallback(CabinetNetwork.VOUCHER_INSERTED_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(voucherInsertedCallback));
            networkManager.configureRouteCallback(CabinetNetwork.VOUCHER_STACKED_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(voucherStackedCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GET_NEXT_VOUCHER_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(getNextVoucherCallback));
            networkManager.configureRouteCallback(CabinetNetwork.PRINT_VOUCHER_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(printVoucherCallback));
            networkManager.configureRouteCallback(CabinetNetwork.LOBBY_INFORMATION_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(lobbyInformationCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GAME_INFORMATION_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(gameInformationCallback));
            networkManager.configureRouteCallback(CabinetNetwork.CONSUME_TICKET_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(consumeTicketCallback));
            networkManager.configureRouteCallback(CabinetNetwork.CONSUME_TICKET_ID_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(consumeTicketCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GET_SITE_STATUS_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(getSiteStatusCallback));
            networkManager.configureRouteCallback(CabinetNetwork.GET_CURRENT_SESSION_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(getCurrentSessionCallback));
            networkManager.configureRouteCallback(CabinetNetwork.AUTOPLAY_ADD_CASH_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(autoplayAddCashCallback));
            networkManager.configureRouteCallback(CabinetNetwork.AUTOPLAY_ADD_CASH_STACKED_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(autoplayAddCashStackedCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_INSTALATION_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixInstallCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_AUTH_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixAuthCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_KEEP_ALIVE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixKeepAliveCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_GET_BALANCE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixGetBalanceCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_IN_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixInCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_OUT_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixOutCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_WITHDRAW_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixWithdrawCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_CONSUME_TICKET_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixConsumeTicketCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_CHECK_SYNC_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixCheckSyncCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_SYNC_BALANCE_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixSyncBalanceCallback));
			networkManager.configureRouteCallback(CabinetNetwork.PIX_TRANSACTION_HISTORY_ROUTE, new Action<global::com.telbeno.common.network.NetworkManager.RequestResponse>(pixGetTransactionHistoryCallback));
        }

        /// <summary>
        /// Checks success at the application level, separately from the HTTP code. Callers first
        /// check that code is 200 and only then ask whether the decoded body's resultStatus equals
        /// Status.ok. The argument is dereferenced, so a null body throws here.
        /// </summary>
        public bool isOK(Response response)
        {
            return response.resultStatus == Status.ok;
        }


        #region routes

        /*
         * Enrollment: first connection to the server, sending serial number to retrieve machine unique identifier.
         */
        public void enrollCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            // wasReceived false means no reply came back at all. That case skips decoding and goes
            // to handleNetworkError, which reports ENROLL_FAILED and then NETWORK_FAILED.
            if (requestResponse.wasReceived)
            {
                // A non-200 code is recorded as an unauthorized enroll attempt before the generic
                // NETWORK_HTTP_ERROR event. The audit entry is written only once until a later
                // successful enroll clears it.
                if (requestResponse.code != HTTP_OK)
                {
                    registerUnauthorizedAttempt("ENROLL", "Unauthorized by server: http code " + requestResponse.code);
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                // The cast assumes this route's body was decoded as
                // ResponseWithAnswer<EnrollAnswer>. Any other type throws InvalidCastException.
                ResponseWithAnswer<EnrollAnswer> response = (ResponseWithAnswer<EnrollAnswer>)requestResponse.data;
                if (isOK(response))
                {                    
                    clearUnauthorizedAttempt("ENROLL");
                    // Only the first element of answer is used. An empty array throws
                    // IndexOutOfRangeException before any model field changes.
                    EnrollAnswer answer = response.answer[0];                
                    // The serial number and alias come from the enrollment record that started
                    // this request, not from the server answer. That record must therefore still
                    // be set when the reply arrives.
                    Cabinet.model.serial_number.Value = Cabinet.model.currentEnrollmentBeingProcessed.serial_number;
                    Cabinet.model.harddiskManufacturerSerial.Value = SystemUtil.getHardDiskSerial(); // obtaining it as close to the enrollment call as possible
                    Cabinet.model.alias.Value = Cabinet.model.currentEnrollmentBeingProcessed.alias;
                    Cabinet.model.security_key.Value = answer.security_key;
                    Cabinet.model.id_site = answer.id_site;
                    Cabinet.model.id_gaming_device_installation = answer.id_gaming_device_installation;
                    Cabinet.model.pos_website_url = answer.pos_website_url;
                    // Runs after all the enrollment fields have been written and before
                    // ENROLL_SUCCEEDED, so listeners of the event see the model already updated.
                    CabinetUtils.UpdateEnrolledFlag();

                    DispatchEventInStates(
                        CabinetStateEventType.ENROLL_SUCCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    // The server's message becomes the audit reason, so a refusal carried in the
                    // body is logged the same way as a refusal by HTTP code.
                    registerUnauthorizedAttempt("ENROLL", response.message);
                    DispatchEventInStates(
                        CabinetStateEventType.ENROLL_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.ENROLL_FAILED,
                    requestResponse.request.id);
            }
            // Clears the pending enrollment record once the reply has been handled, on the
            // transport-failure path as well as after a decoded body.
            Cabinet.model.currentEnrollmentBeingProcessed = null;
        }

        /// <summary>
        /// Handles the unenroll reply and changes no model field. It dispatches the whole decoded
        /// response on success as well as on failure and never indexes answer, so an empty answer
        /// array is accepted.
        /// </summary>
        void unenrollCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {

            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                ResponseWithAnswer<EnrollAnswer> response = (ResponseWithAnswer<EnrollAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    DispatchEventInStates (
                        CabinetStateEventType.UNENROLL_SUCCEEDED,
                        response,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates (
                        CabinetStateEventType.UNENROLL_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.UNENROLL_FAILED,
                    requestResponse.request.id);
            }
        }

        /*
         * Activation: connection using unique identifier, getting security key, session token and binary update URL.
         */
        public void activateCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    registerUnauthorizedAttempt("ACTIVATE", "Unauthorized by server: http code " + requestResponse.code );
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                // Same cast rule as enrollment: the body must have been decoded as
                // ResponseWithAnswer<ActivateAnswer>, and answer[0] below must exist.
                ResponseWithAnswer<ActivateAnswer> response = (ResponseWithAnswer<ActivateAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    clearUnauthorizedAttempt("ACTIVATE");
                    ActivateAnswer answer = response.answer[0];
                    // Activation refreshes the security key and also stores a new session token,
                    // site id, installation id, image limit and POS URL. All of these are written
                    // before ACTIVATE_SUCCEEDED, so listeners read the new values.
                    Cabinet.model.security_key.Value = answer.security_key;
                    Cabinet.model.session_token = answer.session_token;
                    Cabinet.model.id_site = answer.id_site;
                    Cabinet.model.id_gaming_device_installation = answer.id_gaming_device_installation;
                    Cabinet.model.max_game_play_images = answer.max_game_play_images;
                    Cabinet.model.pos_website_url = answer.pos_website_url;
                    // The log records only whether a token arrived, as a boolean, never the token
                    // text.
                    logger.DEBUG(LogCategory.NETWORK_STATUS, "Dropbox configuration from activation received: " + !string.IsNullOrEmpty(answer.dropbox_accesstoken));
                    if (!string.IsNullOrEmpty(answer.dropbox_accesstoken))
                    {
                        // Dropbox setup is optional. The null-conditional call does nothing when
                        // DropboxSync.Main is null, and any exception is logged and swallowed, so
                        // activation still counts as succeeded.
                        try
                        {
                            DropboxSync.Main?.configureAcessToken(answer.dropbox_accesstoken);
                        }
                        catch (Exception e)
                        {
                            logger.ERROR(LogCategory.NETWORK_STATUS, "Failed to configure Dropbox with the received token.");
                        }
                    }
                    // An empty or missing bundle_url leaves the previously stored
                    // bundlesURLSentByServer unchanged.
                    if(!string.IsNullOrEmpty(answer.bundle_url))
                    {
                        // Strips one trailing slash: "files/bundles/" becomes "files/bundles",
                        // while "files/bundles//" keeps one slash. The answer object itself is
                        // changed, so ACTIVATE_SUCCEEDED listeners also see the trimmed value.
                        if (answer.bundle_url[answer.bundle_url.Length -1] == '/') answer.bundle_url = answer.bundle_url.Remove(answer.bundle_url.Length - 1);
                        logger.DEBUG(LogCategory.BUNDLE_UPDATE, "RECEIVED PRIMARY BUNDLES URL FROM SERVER: " + answer.bundle_url);
                        Cabinet.model.bundlesURLSentByServer.Value = answer.bundle_url;
                    }
                    logger.INFO(LogCategory.ACTIVATION, "TOKEN", "received");
                    DispatchEventInStates(
                        CabinetStateEventType.ACTIVATE_SUCCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    registerUnauthorizedAttempt("ACTIVATE", response.message);
                    DispatchEventInStates(
                        CabinetStateEventType.ACTIVATE_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.ACTIVATE_FAILED,
                    requestResponse.request.id);
            }
        }

        /// <summary>
        /// Writes at most one audit entry per target until clearUnauthorizedAttempt runs. Three
        /// failed ENROLL calls in a row produce one entry, and after a successful enroll the next
        /// failure produces another. The entry holds the target, the current ISO 8601 time and the
        /// reason.
        /// </summary>
        private void registerUnauthorizedAttempt(string target, string reason)
        {
            if (!unauthorizedMap.ContainsKey(target))
            {
                unauthorizedMap.Add(target, false);
            }
            if (!unauthorizedMap[target])
            {
                unauthorizedMap[target] = true;
                Cabinet.ramManager.auditLogAuthError("Unauthorized " + target + " attempt at " + GlobalClock.NowISO8601() + ": " + reason);
            }
        }

        /// <summary>
        /// Sets the target back to false, adding the key first if it was never seen, so the next
        /// refusal is audited again.
        /// </summary>
        private void clearUnauthorizedAttempt(string target)
        {
            if (!unauthorizedMap.ContainsKey(target))
            {
                unauthorizedMap.Add(target, false);
            }
            unauthorizedMap[target] = false;
        }

        /// <summary>
        /// Keep-alive changes no model state. It only turns the reply into KEEPALIVE_SUCCEEDED or
        /// KEEPALIVE_FAILED with the decoded Response, or with the generated offline response when
        /// nothing arrived.
        /// </summary>
        public void keepaliveCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                Response response = (Response)requestResponse.data;
                if (isOK(response))
                {
                    DispatchEventInStates(
                        CabinetStateEventType.KEEPALIVE_SUCCEEDED,
                        response,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.KEEPALIVE_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.KEEPALIVE_FAILED,
                    requestResponse.request.id);
            }
        }

        /// <summary>
        /// Emits no success event: a received 200 reply dispatches nothing. Only a reply that never
        /// arrived produces SET_STATUS_FAILED followed by NETWORK_FAILED.
        /// </summary>
        public void setStatusCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                Response response = (Response)requestResponse.data;
                if (isOK(response))
                {
                    return; 
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.SET_STATUS_FAILED,
                    requestResponse.request.id);
            }
        }

        void getTermDisableCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                ResponseWithAnswer<TerminalDisableAnswer> response = (ResponseWithAnswer<TerminalDisableAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    // Only the first TerminalDisableAnswer is forwarded as the success payload;
                    // the failure cases forward the whole response.
                    TerminalDisableAnswer answer = response.answer[0];

                    DispatchEventInStates(
                        CabinetStateEventType.GET_TERM_DISABLE_SUCCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.GET_TERM_DISABLE_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.GET_TERM_DISABLE_FAILED,
                    requestResponse.request.id);
            }
        }

        void getSiteConfigCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                ResponseWithAnswer<SiteConfigAnswer> response = (ResponseWithAnswer<SiteConfigAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    // The site config is stored on the model before the event fires, and the event
                    // carries that same stored object.
                    Cabinet.model.siteConfig = response.answer[0];

                    DispatchEventInStates(
                        CabinetStateEventType.SITE_CONFIG_UPDATE_SUCCEEDED,
                        Cabinet.model.siteConfig,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.SITE_CONFIG_UPDATE_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.SITE_CONFIG_UPDATE_FAILED,
                    requestResponse.request.id);
            }

        }
        
        /// <summary>
        /// Success carries Cabinet.model.credit_meter rather than anything from the reply, because
        /// the body is decoded only as a plain Response with no answer array.
        /// </summary>
        void billInsertedCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if(requestResponse.wasReceived)
            {
                if(requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                Response response = (Response)requestResponse.data;
                if(isOK(response))
                {
                    DispatchEventInStates(
                        CabinetStateEventType.BILL_INSERTED_CONFIRMATION_SUCCEEDED,
                        Cabinet.model.credit_meter,
                        requestResponse.request.id
                        );
                } else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.BILL_INSERTED_CONFIRMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            } else
            {
                // Only an error string exactly equal to "Timeout" (case-sensitive) is reported as
                // CabinetErrorReason.TIMEOUT. Any other error, including null, passes null, so
                // handleNetworkError falls back to the offline reason.
                string reason = requestResponse.error == "Timeout" ? CabinetErrorReason.TIMEOUT : null;

                handleNetworkError(
                    CabinetStateEventType.BILL_INSERTED_CONFIRMATION_FAILED,
                    requestResponse.request.id,
                    reason);
            }
        }

        void billStackedCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    // Unlike most handlers, a non-200 reply here goes through handleNetworkError.
                    // Listeners therefore get a generated offline Response and NETWORK_FAILED
                    // instead of NETWORK_HTTP_ERROR.
                    handleNetworkError(
                        CabinetStateEventType.BILL_STACKED_CONFIRMATION_FAILED,
                        requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<CabinetSessionAnswer> response = (ResponseWithAnswer<CabinetSessionAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    CabinetSessionAnswer answer = response.answer[0];
                    // updateCredits with a CabinetSessionAnswer clears the pending-session flag;
                    // credit_meter is then sent as the event payload.
                    updateCredits(answer);
                    DispatchEventInStates(
                        CabinetStateEventType.BILL_STACKED_CONFIRMATION_SUCCEDEED,
                        Cabinet.model.credit_meter,
                        requestResponse.request.id
                        );
                } else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.BILL_STACKED_CONFIRMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.BILL_STACKED_CONFIRMATION_FAILED,
                    requestResponse.request.id);
            }
        }

        void voucherInsertedCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<VoucherRecordAnswer> response = (ResponseWithAnswer<VoucherRecordAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    // The first VoucherRecordAnswer is the success payload and no model field is
                    // written. An empty answer array throws before anything is dispatched.
                    DispatchEventInStates(
                        CabinetStateEventType.VOUCHER_INSERTED_CONFIRMATION_SUCCEEDED,
                        response.answer[0],
                        requestResponse.request.id
                        );
                } else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.VOUCHER_INSERTED_CONFIRMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            }
            else
            {
                // Uses the same "Timeout" to TIMEOUT mapping as billInsertedCallback.
                string reason = requestResponse.error == "Timeout" ? CabinetErrorReason.TIMEOUT : null;

                handleNetworkError(
                    CabinetStateEventType.VOUCHER_INSERTED_CONFIRMATION_FAILED,
                    requestResponse.request.id,
                    reason);
            }
        }

        void voucherStackedCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    // As in billStackedCallback, a non-200 code is reported as a network failure
                    // rather than as an HTTP error.
                    handleNetworkError(
                        CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_FAILED,
                        requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<CabinetSessionAnswer> response = (ResponseWithAnswer<CabinetSessionAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    CabinetSessionAnswer answer = response.answer[0];
                    updateCredits(answer);

                    DispatchEventInStates(
                        CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_SUCCEDEED,
                        Cabinet.model.credit_meter,
                        requestResponse.request.id
                        );
                } else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.VOUCHER_STACKED_CONFIRMATION_FAILED,
                    requestResponse.request.id);
            }
        }
        
        /// <summary>
        /// Overload chosen for session answers. It sets pendingSessionPostTicketConfirmation to
        /// false through its thread-safe setter and leaves credits alone; the GamePlayResultsAnswer
        /// overload is the one that writes credits.
        /// </summary>
        void updateCredits(CabinetSessionAnswer data)
        {
            Cabinet.model.pendingSessionPostTicketConfirmation.ThreadSafeValue = false;
        }

        /// <summary>
        /// Sets credits to balance[2], the same element the consume handlers treat as the end value
        /// when computing wins. For balance {100, 90, 120} the model receives 120. The array needs
        /// at least three elements.
        /// </summary>
        void updateCredits(GamePlayResultsAnswer data)
        {
            Cabinet.model.updateCredits(data.balance[2]);
        }

        void getNextVoucherCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<long> response = (ResponseWithAnswer<long>)requestResponse.data;
                if (isOK(response))
                {
                    // The whole id array is forwarded without indexing, so an empty list from the
                    // server is passed on as an empty array rather than throwing.
                    long[] voucherIds = response.answer;
                    DispatchEventInStates(
                        CabinetStateEventType.GET_NEXT_VOUCHER_SUCEEDED,
                        voucherIds,
                        requestResponse.request.id);
                } else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.GET_NEXT_VOUCHER_FAILED,
                        response,
                        requestResponse.request.id);
                }
            } else
            {
                handleNetworkError(
                    CabinetStateEventType.GET_NEXT_VOUCHER_FAILED,
                    requestResponse.request.id
                );
            }
        }

        void printVoucherCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if(requestResponse.wasReceived)
            {
                if(requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<CabinetSessionAnswer> response = (ResponseWithAnswer<CabinetSessionAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    CabinetSessionAnswer answer = response.answer[0];
                    // The session answer clears the pending flag before
                    // SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED fires, and the answer itself is the
                    // payload.
                    updateCredits(answer);
                    
                    DispatchEventInStates(
                        CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_SUCCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.SEND_PRINT_TICKET_CONFIRMATION_FAILED,
                    requestResponse.request.id);
            }
        }

        /// <summary>
        /// Lobby results go to Cabinet.gameEvents rather than to the states. The exception is a
        /// transport failure: game listeners then get a failure event with null payload, and the
        /// states also get GET_LOBBY_INFORMATION_FAILED and NETWORK_FAILED through
        /// handleNetworkError.
        /// </summary>
        void lobbyInformationCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if(requestResponse.wasReceived)
            {
                if(requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    // The non-200 path raises both NETWORK_HTTP_ERROR in the states and a game
                    // failure event with no payload.
                    Cabinet.gameEvents.dispatch(
                        GameEventType.GAME_GET_LOBBY_INFORMATION_FAILED,
                        null,
                        requestResponse.request.id
                        );
                    return;
                }
                ResponseWithAnswer<LobbyInformationAnswer> response = (ResponseWithAnswer<LobbyInformationAnswer>)requestResponse.data;
                if(isOK(response))
                {
                    LobbyInformationAnswer answer = response.answer[0];
                    Cabinet.gameEvents.dispatch(
                        GameEventType.GAME_GET_LOBBY_INFORMATION_RESPONSE,
                        answer,
                        requestResponse.request.id
                        );
                } else
                {
                    Cabinet.gameEvents.dispatch(
                        GameEventType.GAME_GET_LOBBY_INFORMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            } else
            {
                Cabinet.gameEvents.dispatch(
                    GameEventType.GAME_GET_LOBBY_INFORMATION_FAILED,
                    null,
                    requestResponse.request.id
                    );
                handleNetworkError(
                    CabinetStateEventType.GET_LOBBY_INFORMATION_FAILED,
                    requestResponse.request.id
                    );
            }
        }

        void gameInformationCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if(requestResponse.wasReceived)
            {
                if(requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<GameInformationAnswer> response = (ResponseWithAnswer<GameInformationAnswer>)requestResponse.data;
                if(isOK(response))
                {
                    GameInformationAnswer answer = response.answer[0];
                    // gamesDefinitions is replaced with the server's list before the response
                    // event, so game listeners that read the model see the new definitions.
                    Cabinet.model.gamesDefinitions = answer.games;
                    Cabinet.gameEvents.dispatch(
                        GameEventType.GAME_GET_GAME_INFORMATION_RESPONSE,
                        answer,
                        requestResponse.request.id
                        );
                } else
                {
                    Cabinet.gameEvents.dispatch(
                        GameEventType.GAME_GET_GAME_INFORMATION_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            } else
            {
                Cabinet.gameEvents.dispatch(
                    GameEventType.GAME_GET_GAME_INFORMATION_FAILED,
                    null,
                    requestResponse.request.id
                    );
                handleNetworkError(
                    CabinetStateEventType.GET_GAME_INFORMATION_FAILED,
                    requestResponse.request.id
                    );
            }
        }
        
        /// <summary>
        /// Builds a new Response stamped with the current clock time and status "error". Its
        /// message and error_description are both set to the given reason, or to
        /// CabinetErrorReason.OFFLINE when reason is null. The specific failure event is dispatched
        /// first and NETWORK_FAILED carrying that event type second, so states receive the detail
        /// before the generic notice.
        /// </summary>
        void handleNetworkError(CabinetStateEventType eventType, Guid id, string reason = null)
        {
            Response response = new Response();
            response.current_time = GlobalClock.Now();
            response.message = response.error_description = reason != null ? reason : CabinetErrorReason.OFFLINE;
            response.status = "error";
            DispatchEventInStates(eventType, response, id);
            networkFailed(eventType, id);
        }

        /// <summary>
        /// Handles both ticket-consume routes. It updates meters, jackpot lock and credits from the
        /// gameplay result before announcing success.
        /// </summary>
        void consumeTicketCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    // A non-200 reply dispatches NETWORK_HTTP_ERROR and then CONSUME_TICKET_FAILED
                    // with null data. Failure listeners must accept a null payload, while other
                    // failures here carry a Response.
                    networkHttpError(requestResponse, requestResponse.request.id);
                    DispatchEventInStates(
                        CabinetStateEventType.CONSUME_TICKET_FAILED,
                        null,
                        requestResponse.request.id);
                    return;
                }

                ResponseWithAnswer<GamePlayResultsAnswer> response = (ResponseWithAnswer<GamePlayResultsAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    retriedConsumeTicket = false;
                    GamePlayResultsAnswer answer = response.answer[0];
                    // Meter deltas come from the three balance values: loses = balance[0] -
                    // balance[1] and wins = balance[2] - balance[1]. With balance {100, 90, 120},
                    // loses is 10 and wins is 30, and both go to MetersHelper before the credit
                    // update.
                    int loses = answer.balance[0] - answer.balance[1];
                    int wins = answer.balance[2] - answer.balance[1];
                    MetersHelper.incrementConsumeTicket(loses, wins);
                    // Any print_jackpot_ticket above zero locks the jackpot, and zero or below
                    // unlocks it, so each successful consume overwrites the previous lock state.
                    Cabinet.model.jackpotLocked = answer.print_jackpot_ticket > 0;
                    updateCredits(answer);

                    DispatchEventInStates(
                        CabinetStateEventType.CONSUME_TICKET_SUCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    // The deadlock test is case-insensitive on the message text and applies only
                    // while retriedConsumeTicket is false. A match resends the same request
                    // object, and nothing is dispatched for this reply.
                    if(response.message != null && response.message.ToLower().Contains("deadlock") && !retriedConsumeTicket)
                    { 
                        // Should never happen, so lets log it and try once more.
                        logger.ERROR(LogCategory.NETWORK_STATUS, "Deadlock detected, will retry ONCE.");
                        networkManager.CALL(requestResponse.request);
                        retriedConsumeTicket = true;
                    }
                    else
                    {
                        DispatchEventInStates(
                            CabinetStateEventType.CONSUME_TICKET_FAILED,
                            response,
                            requestResponse.request.id);
                    }
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.CONSUME_TICKET_FAILED,
                    requestResponse.request.id);
            }
        }

		/// <summary>
		/// Pix variant of ticket consumption. The server wraps a full gameplay result as a JSON
		/// string inside a PixGamePlayResultsAnswer, next to its own pixBalance, ticket id and
		/// message. This handler never calls networkHttpError or handleNetworkError: every failure
		/// sends CONSUME_TICKET_FAILED, with null data except when a decoded body was not ok.
		/// </summary>
		void pixConsumeTicketCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					DispatchEventInStates(
						CabinetStateEventType.CONSUME_TICKET_FAILED,
						null,
						requestResponse.request.id);
					return;
				}

				// The cast requires this route's body to be decoded as
				// ResponseWithAnswer<PixGamePlayResultsAnswer>, and answer[0] below must exist.
				ResponseWithAnswer<PixGamePlayResultsAnswer> responsePixAnswer = (ResponseWithAnswer<PixGamePlayResultsAnswer>)requestResponse.data;
				if (isOK(responsePixAnswer))
				{
                    retriedConsumeTicket = false;
					PixGamePlayResultsAnswer pixGameResult = responsePixAnswer.answer[0];
                    // IncludeFields lets System.Text.Json bind public fields as well as
                    // properties, and MaxDepth 20 makes deeper nesting throw a JsonException. The
                    // options object is built anew on every successful call.
                    JsonSerializerOptions options = new JsonSerializerOptions
                    {
                        IncludeFields             = true,
                        MaxDepth                   = 20,
                        DefaultIgnoreCondition     = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                    };
                    // Deserialize throws JsonException on malformed text and ArgumentNullException
                    // on a null string, and the exception propagates out of this handler. The
                    // inner result's answer[0] must also exist.
                    var responseAnswer = System.Text.Json.JsonSerializer.Deserialize<ResponseWithAnswer<GamePlayResultsAnswer>>(pixGameResult.gameplayResultAnswer, options);
					GamePlayResultsAnswer answer = responseAnswer.answer[0];
                    int loses = pixGameResult.pixBalance[0] - pixGameResult.pixBalance[1];
                    int wins = pixGameResult.pixBalance[2] - pixGameResult.pixBalance[1];
                    // pixBalance replaces the inner balance before updateCredits, so credits come
                    // from pixBalance[2]. For pixBalance {50, 40, 70}, the meters get loses 10 and
                    // wins 30, and credits become 70.
                    answer.balance = pixGameResult.pixBalance;
					MetersHelper.incrementConsumeTicket(loses, wins);
					Cabinet.model.jackpotLocked = answer.print_jackpot_ticket > 0;
					updateCredits(answer);
                    // The Pix ticket id and message are stored on the model before
                    // CONSUME_TICKET_SUCEEDED, so listeners can read them while handling the
                    // event.
                    Cabinet.model.pixCurrentTicketID = pixGameResult.ticketID;
                    Cabinet.model.pixConfirmBetMessage = pixGameResult.message;

					DispatchEventInStates(
						CabinetStateEventType.CONSUME_TICKET_SUCEEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					// Same one-shot deadlock resend as consumeTicketCallback, using the same flag.
					// A retry spent on one route also blocks a retry on the other until a success
					// on either clears it.
					if (responsePixAnswer.message != null && responsePixAnswer.message.ToLower().Contains("deadlock") && !retriedConsumeTicket)
					{
						// Should never happen, so lets log it and try once more.
						logger.ERROR(LogCategory.NETWORK_STATUS, "Deadlock detected, will retry ONCE.");
						networkManager.CALL(requestResponse.request);
						retriedConsumeTicket = true;
					}
					else
					{
						DispatchEventInStates(
							CabinetStateEventType.CONSUME_TICKET_FAILED,
							responsePixAnswer,
							requestResponse.request.id);
					}
				}
			}
			else
			{
				// A reply that never arrived yields only CONSUME_TICKET_FAILED with null data; no
				// NETWORK_FAILED event follows.
				DispatchEventInStates(
					CabinetStateEventType.CONSUME_TICKET_FAILED,
					null,
					requestResponse.request.id);
			}
		}

		/// <summary>
		/// Reports Pix sync checks to the states only, with no model change. Non-200 and missing
		/// replies both carry null, while a received body is forwarded whole whether or not it is
		/// ok.
		/// </summary>
		void pixCheckSyncCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_RESPONSE_FAILED,
						null,
						requestResponse.request.id);
					return;
				}

				Response response = (Response)requestResponse.data;
				if (isOK(response))
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_RESPONSE_SUCCEDED,
						response,
						requestResponse.request.id);
				}
				else
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
				}
			}
			else
			{
				DispatchEventInStates(
					CabinetStateEventType.PIX_SYNC_RESPONSE_FAILED,
					null,
					requestResponse.request.id);
			}
		}

		/// <summary>
		/// Same pattern as pixCheckSyncCallback, with the PIX_SYNC_BALANCE_RESPONSE_* events.
		/// </summary>
		void pixSyncBalanceCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_FAILED,
						null,
						requestResponse.request.id);
					return;
				}

				Response response = (Response)requestResponse.data;
				if (isOK(response))
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_SUCCEDED,
						response,
						requestResponse.request.id);
				}
				else
				{
					DispatchEventInStates(
						CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
				}
			}
			else
			{
				DispatchEventInStates(
					CabinetStateEventType.PIX_SYNC_BALANCE_RESPONSE_FAILED,
					null,
					requestResponse.request.id);
			}
		}
        #endregion

        void getSiteStatusCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }

                ResponseWithAnswer<SiteStatusMsgAnswer> response = (ResponseWithAnswer<SiteStatusMsgAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    // Stores the first SiteStatusMsgAnswer in the model before dispatching that
                    // same object.
                    Cabinet.model.siteStatus = response.answer[0];
                    DispatchEventInStates(
                        CabinetStateEventType.GET_SITE_STATUS_SUCCEEDED,
                        Cabinet.model.siteStatus,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.GET_SITE_STATUS_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.GET_SITE_STATUS_FAILED,
                    requestResponse.request.id);
            }
        }

        void getCurrentSessionCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<CabinetSessionAnswer> response = (ResponseWithAnswer<CabinetSessionAnswer>)requestResponse.data;
                if (isOK(response))
                {
                    CabinetSessionAnswer answer = response.answer[0];
                    // The session answer only clears the pending-session flag before being
                    // dispatched; no credits are written from it.
                    updateCredits(answer);
                    DispatchEventInStates(
                        CabinetStateEventType.GET_CURRENT_SESSION_SUCEEDED,
                        answer,
                        requestResponse.request.id);
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.GET_CURRENT_SESSION_FAILED,
                        response,
                        requestResponse.request.id);
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.GET_CURRENT_SESSION_FAILED,
                    requestResponse.request.id);
            }
        }

        /// <summary>
        /// Like billInsertedCallback, success carries the current credit_meter. Unlike that
        /// handler, a transport failure here always uses the offline reason.
        /// </summary>
        void autoplayAddCashCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                Response response = (Response)requestResponse.data;
                if (isOK(response))
                {
                    DispatchEventInStates(
                        CabinetStateEventType.AUTOPLAY_ADD_CASH_SUCCEEDED,
                        Cabinet.model.credit_meter,
                        requestResponse.request.id
                        );
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.AUTOPLAY_ADD_CASH_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.AUTOPLAY_ADD_CASH_FAILED,
                    requestResponse.request.id);
            }
        }
        
        void autoplayAddCashStackedCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
        {
            if (requestResponse.wasReceived)
            {
                if (requestResponse.code != HTTP_OK)
                {
                    networkHttpError(requestResponse, requestResponse.request.id);
                    return;
                }
                ResponseWithAnswer<CabinetSessionAnswer> response = (ResponseWithAnswer<CabinetSessionAnswer>)requestResponse.data;
                if (isOK(response))
                {                    
                    // Clears the pending flag using the first session answer, then sends
                    // credit_meter as the payload.
                    updateCredits(response.answer[0]);
                    DispatchEventInStates(
                        CabinetStateEventType.AUTOPLAY_ADD_CASH_STACKED_SUCCEEDED,
                        Cabinet.model.credit_meter,
                        requestResponse.request.id
                        );
                }
                else
                {
                    DispatchEventInStates(
                        CabinetStateEventType.AUTOPLAY_ADD_CASH_STACKED_FAILED,
                        response,
                        requestResponse.request.id
                        );
                }
            }
            else
            {
                handleNetworkError(
                    CabinetStateEventType.AUTOPLAY_ADD_CASH_FAILED,
                    requestResponse.request.id);
            }
        }

        /// <summary>
        /// Single path for state events: each payload and request id is wrapped in a new
        /// CabinetStateEvent and passed to Cabinet.FSM.DispatchInAllStates.
        /// </summary>
        void DispatchEventInStates(CabinetStateEventType eventType, System.Object data, Guid id)
        {
            Cabinet.FSM.DispatchInAllStates(new CabinetStateEvent(eventType, data, id));
        }

        /// <summary>
        /// The data of NETWORK_FAILED is the CabinetStateEventType of the call that failed, not a
        /// Response.
        /// </summary>
        void networkFailed(CabinetStateEventType typeOfFail, Guid id)
        {
            DispatchEventInStates(CabinetStateEventType.NETWORK_FAILED, typeOfFail, id);
        }
        /// <summary>
        /// Passes the whole RequestResponse so listeners can read the HTTP code and the request
        /// themselves. This method sends no call-specific failure event.
        /// </summary>
        void networkHttpError(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse, Guid id)
        {
            DispatchEventInStates(CabinetStateEventType.NETWORK_HTTP_ERROR, requestResponse, id);
        }

		#region Pix

		//----------Instalation---------
		void pixInstallCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			// Pix install results go to gameEvents. A 200 reply with a non-null PixInstallAnswer
			// succeeds, and a null body sends the failure event with that null as payload. The
			// body is cast straight to PixInstallAnswer, without the Response wrapper, so no
			// status check is made.
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					networkHttpError(requestResponse, requestResponse.request.id);
					return;
				}

				// Throws InvalidCastException if data holds another type. Null data casts to null
				// and takes the failure branch.
				PixInstallAnswer response = (PixInstallAnswer)requestResponse.data;
				if (response != null)
				{
					Cabinet.gameEvents.dispatch<PixInstallAnswer>(
					   GameEventType.GAME_PIX_INSTALATION_RESPONSE_SUCCEDED,
					   response,
					   requestResponse.request.id);
				}
				else if (response == null)
				{
					Cabinet.gameEvents.dispatch<PixInstallAnswer>(
						GameEventType.GAME_PIX_INSTALATION_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
				}
			}
			else
			{
				// A missing reply goes to the states, not to gameEvents, as
				// SEND_GAME_PIX_INSTALATION_RESPONSE_FAILED followed by NETWORK_FAILED.
				handleNetworkError(
					   CabinetStateEventType.SEND_GAME_PIX_INSTALATION_RESPONSE_FAILED,
					   requestResponse.request.id
					);
			}
		}

		//----------Authentication---------
		void pixAuthCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					networkHttpError(requestResponse, requestResponse.request.id);
					return;
				}

				// A null answer body is treated like a reply that never arrived: both produce the
				// offline-reason failure and NETWORK_FAILED.
				PixAuthAnswer response = (PixAuthAnswer)requestResponse.data;
				if (response != null)
				{
					DispatchEventInStates(
						CabinetStateEventType.GET_PIX_AUTHENTICATION_SUCEEDED,
						response,
						requestResponse.request.id);
				}
				else
				{
					handleNetworkError(
						CabinetStateEventType.GET_PIX_AUTHENTICATION_FAILED,
						requestResponse.request.id
					   );
				}
			}
			else
			{
				handleNetworkError(
					CabinetStateEventType.GET_PIX_AUTHENTICATION_FAILED,
					requestResponse.request.id
				   );
			}
		}


		//----------KeepAlive---------
		void pixKeepAliveCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			// Every failure sends SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED with null data and no
			// NETWORK_FAILED, so a missed Pix keep-alive reaches only that event's listeners.
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED,
						null,
						requestResponse.request.id);
					return;
				}

				PixKeepAliveAnswer answer = (PixKeepAliveAnswer)requestResponse.data;

				if (answer != null)
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_SUCCEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED,
						answer,
						requestResponse.request.id);
				}
			}
			else
			{
				DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_KEEP_ALIVE_RESPONSE_FAILED,
						null,
						requestResponse.request.id);
			}
		}

		//----------Get Balance---------
		void pixGetBalanceCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{

			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					networkHttpError(requestResponse, requestResponse.request.id);
					return;
				}

				PixGetBalanceAnswer answer = (PixGetBalanceAnswer)requestResponse.data;

				if (answer != null)
				{
					// The balance from the answer is written to the model before
					// GET_PIX_GETBALANCE_SUCEEDED, so listeners see the new credits.
					Cabinet.model.updateCredits(answer.balance);
					DispatchEventInStates(
						CabinetStateEventType.GET_PIX_GETBALANCE_SUCEEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					handleNetworkError(
						CabinetStateEventType.GET_PIX_GETBALANCE_FAILED,
						requestResponse.request.id
						);
				}
			}
			else
			{
				handleNetworkError(
					CabinetStateEventType.GET_PIX_GETBALANCE_FAILED,
					requestResponse.request.id
				   );
			}
		}

		void pixGetTransactionHistoryCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					networkHttpError(requestResponse, requestResponse.request.id);
					return;
				}

				// The history answer type is nested in CabinetNetwork. Success forwards it whole,
				// and a null body sends the failure event with null as payload.
				CabinetNetwork.PixHistoryAnswer answer = (CabinetNetwork.PixHistoryAnswer)requestResponse.data;

				if (answer != null)
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_TRANSACTION_HISTORY_RESPONSE_SUCCEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_TRANSACTION_HISTORY_RESPONSE_FAILED,
						answer,
						requestResponse.request.id);
				}
			}
			else
			{
				handleNetworkError(
					CabinetStateEventType.SEND_GAME_PIX_TRANSACTION_HISTORY_RESPONSE_FAILED,
					requestResponse.request.id
					);
			}
		}

		//-----------PixIn---------
		void pixInCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			// Every failure path, whether non-200 code, not-ok body or missing reply, sends a new
			// Response with the fixed text "Pix operation failed.". Listeners therefore never
			// receive the server's own message, and no NETWORK_FAILED follows.
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					Response response = new Response();
					response.current_time = GlobalClock.Now();
					response.message = response.error_description = "Pix operation failed.";
					response.status = "error";
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
					return;
				}

				Response answer = (Response)requestResponse.data;
				if (isOK(answer))
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_SUCCEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					Response response = new Response();
					response.current_time = GlobalClock.Now();
					response.message = response.error_description = "Pix operation failed.";
					response.status = "error";
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
				}
			}
			else
			{
				Response response = new Response();
				response.current_time = GlobalClock.Now();
				response.message = response.error_description = "Pix operation failed.";
				response.status = "error";
				DispatchEventInStates(
					CabinetStateEventType.SEND_GAME_PIX_IN_RESPONSE_FAILED,
					response,
					requestResponse.request.id);
			}
		}

		//-----------Withdraw---------

		void pixWithdrawCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			// Withdraw results go to gameEvents. Non-200 and missing replies use the dispatch
			// overload that takes only the type and id, so they carry no payload. A not-ok body is
			// forwarded whole, and success forwards the first PixWithdrawAnswer.
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					Cabinet.gameEvents.dispatch(
						GameEventType.GAME_PIX_WITHDRAW_RESPONSE_FAILED,
						requestResponse.request.id
						);
					return;
				}

				ResponseWithAnswer<PixWithdrawAnswer> answer = (ResponseWithAnswer<PixWithdrawAnswer>)requestResponse.data;

				if (isOK(answer))
				{
					Cabinet.gameEvents.dispatch<PixWithdrawAnswer>(
						GameEventType.GAME_PIX_WITHDRAW_RESPONSE_SUCCEDED,
						answer.answer[0],
						requestResponse.request.id);
				}
				else
				{
					Cabinet.gameEvents.dispatch<ResponseWithAnswer<PixWithdrawAnswer>>(
						GameEventType.GAME_PIX_WITHDRAW_RESPONSE_FAILED,
						answer,
						requestResponse.request.id);
				}
			}
			else
			{
				Cabinet.gameEvents.dispatch(
					GameEventType.GAME_PIX_WITHDRAW_RESPONSE_FAILED,
					requestResponse.request.id
					);
			}
		}

		//-----------PixOut---------
		void pixOutCallback(global::com.telbeno.common.network.NetworkManager.RequestResponse requestResponse)
		{
			// Built the same way as pixInCallback, with the SEND_GAME_PIX_OUT_RESPONSE_* events
			// and the same fixed failure text on every failure path.
			if (requestResponse.wasReceived)
			{
				if (requestResponse.code != HTTP_OK)
				{
					Response response = new Response();
					response.current_time = GlobalClock.Now();
					response.message = response.error_description = "Pix operation failed.";
					response.status = "error";
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
					return;
				}

				Response answer = (Response)requestResponse.data;

				if (isOK(answer))
				{
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_SUCCEDED,
						answer,
						requestResponse.request.id);
				}
				else
				{
					Response response = new Response();
					response.current_time = GlobalClock.Now();
					response.message = response.error_description = "Pix operation failed.";
					response.status = "error";
					DispatchEventInStates(
						CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_FAILED,
						response,
						requestResponse.request.id);
				}
			}
			else
			{
				Response response = new Response();
				response.current_time = GlobalClock.Now();
				response.message = response.error_description = "Pix operation failed.";
				response.status = "error";
				DispatchEventInStates(
					CabinetStateEventType.SEND_GAME_PIX_OUT_RESPONSE_FAILED,
					response,
					requestResponse.request.id);
			}
		}
		#endregion
	}

}
