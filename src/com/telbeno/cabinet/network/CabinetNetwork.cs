/*
 * Builds and sends the cabinet's requests to two remote endpoints: the main server, whose routes
 * mostly carry the session token in the path, and the Pix server, most of whose routes take JSON
 * bodies. configure resolves both base URLs, binds them to the endpoint names, and registers each
 * route name with its method and path template. The request methods then refer to those names when
 * they call NetworkManager.CALL, and most hand back the Guid it returns. Data comes from the
 * shared static Cabinet.model (session token, Pix token, serial number, credit meter, next voucher
 * token), so each request reflects the model at the moment it is built. Several Pix requests embed
 * resolved main-server URLs, a fresh bill Guid and a serialized voucher inside their bodies.
 */
using System;
using System.Collections.Generic;
using com.telbeno.common.clock;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Wraps a NetworkManager and reads everything else it sends from Cabinet.model at call time,
    /// so the same instance serves every session.
    /// </summary>
    public class CabinetNetwork
    {
        /// <summary>
        /// Default Pix base URL, used unless the build has hacks enabled.
        /// </summary>
        private static readonly string PIX_SERVER_PROD_URL = "https://pix-prod.example/api/v1/pix";
        /// <summary>
        /// Fallback written into Cabinet.model.pixServerURL when hacks are enabled and that value
        /// is empty.
        /// </summary>
        private static readonly string PIX_SERVER_DEVEL_URL = "https://pix-devel.example/api/v1/pix";

        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetNetwork));

        /// <summary>
        /// An endpoint name, not a URL: changePixServerUrl binds it to the Pix base URL, and the
        /// Pix requests pass it to CALL.
        /// </summary>
        public static readonly string PIX_SERVER_ENDPOINT = "pix_server";

        /// <summary>
        /// Endpoint name that changeServerUrl binds to the main server URL with /pt appended.
        /// </summary>
        public static readonly string SERVER_ENDPOINT = "server";

        /// <summary>
        /// The route names below are only keys; the method and path for each is set in configure,
        /// so adding a route needs an entry in both places.
        /// </summary>
        public static readonly string ENROLL_ROUTE = "enroll";
        public static readonly string UNENROLL_ROUTE = "unenroll";
        public static readonly string ACTIVATE_ROUTE = "activate";
        public static readonly string KEEP_ALIVE_ROUTE = "keepalive";
        public static readonly string SET_STATUS_ROUTE = "set_status";
        public static readonly string SEND_LOGS_ROUTE = "send_logs";
        public static readonly string GET_TERM_DISABLE_ROUTE = "get_term_disable";

        public static readonly string SEND_METERS_ROUTE = "send_meters";

        public static readonly string GET_SITE_CONFIG_ROUTE = "get_site_config";

        public static readonly string BILL_INSERTED_ROUTE = "bill_inserted";
        public static readonly string BILL_STACKED_ROUTE = "bill_stacked";

        /// <summary>
        /// These two names are registered with the same bill_inserted and bill_stacked paths as the
        /// bill routes, but keep their own names and CALL arguments.
        /// </summary>
        public static readonly string AUTOPLAY_ADD_CASH_ROUTE = "autoplay_add_cash";
        public static readonly string AUTOPLAY_ADD_CASH_STACKED_ROUTE = "autoplay_add_cash_stacked";

        public static readonly string VOUCHER_INSERTED_ROUTE = "voucher_inserted";
        public static readonly string VOUCHER_STACKED_ROUTE = "voucher_stacked";

        public static readonly string GET_NEXT_VOUCHER_ROUTE = "get_next_voucher";

        public static readonly string PRINT_VOUCHER_ROUTE = "print_voucher";

        public static readonly string GET_CURRENT_SESSION_ROUTE = "get_current_session";

        public static readonly string LOBBY_INFORMATION_ROUTE = "lobby_information";
        public static readonly string GAME_INFORMATION_ROUTE = "game_information";

        public static readonly string CONSUME_TICKET_ROUTE = "consume_ticket";
        public static readonly string CONSUME_TICKET_ID_ROUTE = "consume_ticket_id";

        public static readonly string GET_SITE_STATUS_ROUTE = "get_site_status";

        /// <summary>
        /// Pix route paths are relative to the Pix endpoint, not the main server.
        /// </summary>
        public static readonly string PIX_INSTALATION_ROUTE = "pix_install";
        public static readonly string PIX_AUTH_ROUTE = "pix_auth";
        public static readonly string PIX_KEEP_ALIVE_ROUTE = "pix_keep_alive";
        public static readonly string PIX_GET_BALANCE_ROUTE = "pix_get_balance";
        public static readonly string PIX_IN_ROUTE = "pix_in";
        public static readonly string PIX_WITHDRAW_ROUTE = "pix_withdraw";
        public static readonly string PIX_OUT_ROUTE = "pix_out";
        public static readonly string PIX_CONSUME_TICKET_ROUTE = "pix_consume_ticket";
        public static readonly string PIX_CHECK_SYNC_ROUTE = "check_sync";
        public static readonly string PIX_SYNC_BALANCE_ROUTE = "sync_balance";



        public static readonly string PIX_TRANSACTION_HISTORY_ROUTE = "transaction_history";
        /// <summary>
        /// These base-URL routes are never called directly in this class; their paths are resolved
        /// against the main server endpoint and embedded as strings in Pix request bodies.
        /// </summary>
        public static readonly string PIX_SYNC_ADD_CASH_BASE_URL_ROUTE = "pix_sync_add_cash_base_url";
        public static readonly string PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE = "pix_sync_add_cash_stacked_base_url"; 
        public static readonly string PIX_SYNC_CASHOUT_BASE_URL_ROUTE = "pix_sync_cashout_base_url";
        public static readonly string PIX_CONSUME_TICKET_BASE_URL_ROUTE = "pix_consume_ticket_base_url";
        public static readonly string PIX_CONSUME_TICKET_WITH_ID_BASE_URL_ROUTE = "pix_consume_ticket_with_id_base_url";

        /// <summary>
        /// Body for pixCheckSync, identifying the machine and giving the Pix server the resolved
        /// get_current_session URL for this session plus the Pix token.
        /// </summary>
        private class CheckSyncDTO : Jsonable
        {
            public string machineId { get; set; }
            public string currentSessionRoute { get; set; }
            public string sessionToken { get; set; }
            public string pixToken { get; set; }

            public CheckSyncDTO(string deviceId, string currentSessionRoute, string pixToken)
            {
                this.machineId = deviceId;
                this.currentSessionRoute = currentSessionRoute;
                this.pixToken = pixToken;
            }
        }

        /// <summary>
        /// Body for pixSyncBalance; routes is filled by the caller after construction, and json
        /// holds a voucher already serialized to a string, so it travels as a nested JSON string
        /// rather than an object.
        /// </summary>
        private class PixSyncBalanceDto : Jsonable
        {
            public string machineId { get; set; }
            public string currentSessionRoute { get; set; }
            public string pixToken { get; set; }
            public Routes routes { get; set; }
            public string json { get; set; }


            public PixSyncBalanceDto(string deviceId, string currentSessionRoute, string pixToken)
            {
                this.machineId = deviceId;
                this.currentSessionRoute = currentSessionRoute;
                this.pixToken = pixToken;
                routes = new Routes();
                json = string.Empty;
            }
        }


        /// <summary>
        /// Body for pixIn: the Pix value with status, validacao and the credit meter at send time,
        /// plus the route bundle and a serialized voucher that the constructor leaves empty for the
        /// caller to fill.
        /// </summary>
        private class PixInCall : Jsonable
        {
            public string machineId { get; set; }
            public string token { get; set; }
            public int value { get; set; }
            public int status { get; set; }
            public int validacao { get; set; }
            public int currentCredits { get; set; }
            public Routes routes { get; set; }
            public string json { get; set; }

            public PixInCall(string machineId, string token, int value, int status, int validacao, int currentCredits)
            {
                this.machineId = machineId;
                this.token = token;
                this.value = value;
                this.status = status;
                this.validacao = validacao;
                this.currentCredits = currentCredits;
                this.routes = new Routes();
                this.json = string.Empty;
            }
        }

        /// <summary>
        /// Same shape as PixInCall without status; used by pixOut.
        /// </summary>
        private class PixOutCall : Jsonable
        {
            public string machineId { get; set; }
            public string token { get; set; }
            public int value { get; set; }
            public int validacao { get; set; }
            public int currentCredits { get; set; }
            public Routes routes { get; set; }
            public string json { get; set; }

            public PixOutCall(string machineId, string token, int value, int validacao, int currentCredits)
            {
                this.machineId = machineId;
                this.token = token;
                this.value = value;
                this.validacao = validacao;
                this.currentCredits = currentCredits;
                this.routes = new Routes();
                this.json = string.Empty;
            }
        }

        /// <summary>
        /// Body for pixWithdraw; it has no constructor, so it is filled through an object
        /// initializer.
        /// </summary>
        private class PixWithdrawCall : Jsonable
        {
            public string token { get; set; }
            public int value { get; set; }
        }

        /// <summary>
        /// Bundle of resolved main-server URLs, the session token and a new bill Guid, built the
        /// same way in pixConsumeTicket, pixIn, pixOut and pixSyncBalance. Its members are public
        /// fields rather than properties.
        /// </summary>
        public class Routes
        {
            public string cashInRoute;
            public string cashInStackedRoute;
            public string cashOutRoute;
            public string sessionToken;
            public string billGuid;
        }
        
        /// <summary>
        /// Body for pixConsumeTicket: routeUrl is the resolved consume_ticket or consume_ticket_id
        /// URL, currentSessionRoute is the resolved current-session URL, and ticketId is null when
        /// no ticket id was requested.
        /// </summary>
        public class PixConsumeTicketCall
        {
            public string machineId { get; set; }

            public string routeUrl { get; set; }
            public string sessionToken { get; set; }
            public string currentSessionRoute { get; set; }
            
            public string gameId { get; set; }
            public string gameGuid { get; set; }
            public string ticketId { get; set; }
            
            /// <summary>
            /// The constructor leaves this null; pixConsumeTicket sets it after construction.
            /// </summary>
            public PixMakeBetWinCall makeBetWinCall { get; set; }
            /// <summary>
            /// Created empty by the constructor; pixConsumeTicket fills every field.
            /// </summary>
            public Routes routeDto { get; set; }

            public PixConsumeTicketCall(string machineId, string routeUrl, string sessionToken, string currentSessionRoute, string gameId, string gameGuid, string ticketId)
            {
                this.machineId = machineId;
                this.routeUrl = routeUrl;
                this.sessionToken = sessionToken;
                this.currentSessionRoute = currentSessionRoute;
                this.gameId = gameId;
                this.gameGuid = gameGuid;
                this.ticketId = ticketId;
                routeDto = new Routes();
            }
        }
        /// <summary>
        /// Bet details nested in PixConsumeTicketCall; pixConsumeTicket always passes 0 for
        /// validacao. The constructor's betValue argument is stored in the lowercase betvalue
        /// property.
        /// </summary>
        public class PixMakeBetWinCall
        {
            public string token { get; set; }
            public int betvalue { get; set; }
            public int gamecod { get; set; }
            public int validacao { get; set; }

            public PixMakeBetWinCall(string token, int betValue, int gamecod, int validacao)
            {
                this.token = token;
                this.betvalue = betValue;
                this.gamecod = gamecod;
                this.validacao = validacao;
            }
        }

        /// <summary>
        /// Deserialized answer of pixGetTransactionHistory: one page of transactions in content
        /// plus paging metadata.
        /// </summary>
        public class PixHistoryAnswer
        {
            public List<PixTransaction> content { get; set; }
            public Pageble pageable { get; set; }
            public int totalPages { get; set; }
            public int totalElements { get; set; }
            public bool last { get; set; }
            public int size { get; set; }
            public int number { get; set; }
            public bool first { get; set; }
            public bool empty { get; set; }
        }
        
        /// <summary>
        /// One history entry comparing the Pix balance with the cabinet balance, held in
        /// pilotBalance, for an operation that failed at stepFailed.
        /// </summary>
        public class PixTransaction
        {
            public int pilotBalance { get; set; }
            public int pixBalance { get; set; }
            public string operationName { get; set; }
            public string stepFailed { get; set; }
            public DateTime failedTime { get; set; }
            public bool solved { get; set; }
            public DateTime? solvedTime { get; set; }
            /// <summary>
            /// failedTime is printed as stored, not through FailedTimeLocal.
            /// </summary>
            public string GetResume()
            {
                return $"Operation: {operationName}, Step Failed: {stepFailed}, Failed Time: {failedTime}, Solved: {solved}, Pix Balance: {pixBalance}, Cabinet Balance: {pilotBalance}";
            }
            /// <summary>
            /// Groups step names into cabinet-side or Pix-side failures. Matching is exact and
            /// case-sensitive, so "billinsert", an unlisted name or a null stepFailed all fall to
            /// default and return "Unknown error".
            /// </summary>
            public string GetTranslatedStepFailed()
            {
                switch (stepFailed)
                {
                    case "BillInsert":
                    case "BillStacked":
                    case "Cashout":
                    case "ConsumeTicket":
                        return "Cabinet operation failed";
                    case "PixPayWin":
                    case "PixBet":
                        return "Pix operation failed";
                    default:
                        return "Unknown error";
                }
            }
            /// <summary>
            /// DateTime.ToLocalTime leaves a Local value unchanged and treats Utc and Unspecified
            /// values as UTC before shifting them.
            /// </summary>
            public DateTime FailedTimeLocal
            {
                get { return failedTime.ToLocalTime(); }
            }                        
        }
        
        /// <summary>
        /// Paging details nested in PixHistoryAnswer.
        /// </summary>
        public class Pageble
        {
            public int pageNumber { get; set; }
            public int pageSize { get; set; }
            public int offset { get; set; }
            public bool unpaged { get; set; }
            public bool paged { get; set; }
        }
        
        /// <summary>
        /// Every CALL in this class goes through this manager, and configure registers the
        /// endpoints and routes on it.
        /// </summary>
        public NetworkManager networkManager;

        public CabinetNetwork(NetworkManager networkManager)
        {
            this.networkManager = networkManager;
        }

        /// <summary>
        /// Resolves both base URLs, binds them to the endpoint names, then registers the routes;
        /// the request methods look up these names. It reads Cabinet.model and
        /// CabinetMain.Instance, so both must be ready when it runs.
        /// </summary>
        public void configure()
        {
            Uri uriResult;
            bool result = Uri.TryCreate(Cabinet.model.serverUrl.Value, UriKind.Absolute, out uriResult) 
                          && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            // The build's serverURL replaces the stored value on failure, so the fallback is
            // written back into the model rather than only used for this call.
            if (!result || string.IsNullOrEmpty(Cabinet.model.serverUrl.Value))
            {
                Cabinet.model.serverUrl.Value = CabinetMain.Instance.gameBuildSettings.serverURL;
            }
            
            // Without hacks the built-in Pix URL is used and Cabinet.model.pixServerURL is
            // ignored.
            var pixServerURL = PIX_SERVER_PROD_URL;
            if (CabinetMain.Instance.gameBuildSettings.hacksEnabled)
            {
                // An empty override is first set to the development URL, so with hacks enabled the
                // model holds a Pix URL either way.
                if (string.IsNullOrEmpty(Cabinet.model.pixServerURL.Value))
                {
                    Cabinet.model.pixServerURL.Value = PIX_SERVER_DEVEL_URL;
                }
                
                pixServerURL = Cabinet.model.pixServerURL.Value;
            }

            // Both endpoints are bound before any route is registered.
            changeServerUrl(Cabinet.model.serverUrl.Value);
            changePixServerUrl(pixServerURL);
            networkManager.configureRoute(ENROLL_ROUTE, RequestMethod.POST, "/enroll");
            networkManager.configureRoute(UNENROLL_ROUTE, RequestMethod.POST, "/unenroll");
            networkManager.configureRoute(ACTIVATE_ROUTE, RequestMethod.POST, "/activate");
            // A placeholder in braces is filled from the route-parameter dictionary passed to CALL
            // under the same key, such as session_token.
            networkManager.configureRoute(KEEP_ALIVE_ROUTE, RequestMethod.GET, "/keepalive/{session_token}");
            networkManager.configureRoute(SET_STATUS_ROUTE, RequestMethod.POST, "/set_status/{session_token}");
            networkManager.configureRoute(SEND_LOGS_ROUTE, RequestMethod.POST, "/send_logs/{session_token}");
            networkManager.configureRoute(GET_TERM_DISABLE_ROUTE, RequestMethod.GET, "/get_term_disable/{session_token}");
            networkManager.configureRoute(SEND_METERS_ROUTE, RequestMethod.POST, "/send_meters/{session_token}");
            networkManager.configureRoute(GET_SITE_CONFIG_ROUTE, RequestMethod.GET, "/get_site_config/{session_token}");
            networkManager.configureRoute(BILL_INSERTED_ROUTE, RequestMethod.GET,
                "/bill_inserted/{session_token}/{bill_value}/{guid}");
            networkManager.configureRoute(BILL_STACKED_ROUTE, RequestMethod.GET,
                "/bill_stacked/{session_token}/{bill_value}/{guid}");
            networkManager.configureRoute(VOUCHER_INSERTED_ROUTE, RequestMethod.GET,
                "/voucher_inserted/{session_token}/{barcode}");
            networkManager.configureRoute(VOUCHER_STACKED_ROUTE, RequestMethod.GET,
                "/voucher_stacked/{session_token}/{stacked}/{barcode}");
            // Same paths as BILL_INSERTED_ROUTE and BILL_STACKED_ROUTE, so autoplay cash reaches
            // the same server operations under separate route names.
            networkManager.configureRoute(AUTOPLAY_ADD_CASH_ROUTE, RequestMethod.GET,
                "/bill_inserted/{session_token}/{bill_value}/{guid}");
            networkManager.configureRoute(AUTOPLAY_ADD_CASH_STACKED_ROUTE, RequestMethod.GET,
                "/bill_stacked/{session_token}/{bill_value}/{guid}");
            networkManager.configureRoute(GET_NEXT_VOUCHER_ROUTE, RequestMethod.GET,
                "/get_next_voucher/{session_token}");
            networkManager.configureRoute(PRINT_VOUCHER_ROUTE, RequestMethod.POST, "/print_voucher/{session_token}");
            networkManager.configureRoute(GET_CURRENT_SESSION_ROUTE, RequestMethod.GET,
                "/get_current_session/{session_token}");
            networkManager.configureRoute(LOBBY_INFORMATION_ROUTE,RequestMethod.GET, "/lobby_information/{session_token}");
            networkManager.configureRoute(GAME_INFORMATION_ROUTE,RequestMethod.GET, "/game_information/{session_token}/{title}");
            networkManager.configureRoute(CONSUME_TICKET_ROUTE,RequestMethod.GET, "/consume_ticket/{session_token}/{game_id}/{guid}");
            networkManager.configureRoute(CONSUME_TICKET_ID_ROUTE,RequestMethod.GET, "/consume_ticket_id/{session_token}/{game_id}/{guid}/{ticket_id}");
            networkManager.configureRoute(GET_SITE_STATUS_ROUTE, RequestMethod.GET,
                "/get_site_status/{session_token}");
            
            // Apart from history, the Pix routes have no placeholders, and their data travels in
            // JSON bodies.
            networkManager.configureRoute(PIX_INSTALATION_ROUTE, RequestMethod.POST, "/install");
            networkManager.configureRoute(PIX_AUTH_ROUTE, RequestMethod.POST, "/authentic");
            networkManager.configureRoute(PIX_KEEP_ALIVE_ROUTE, RequestMethod.POST, "/keepalive");
            networkManager.configureRoute(PIX_GET_BALANCE_ROUTE, RequestMethod.POST, "/getbalance");
            networkManager.configureRoute(PIX_IN_ROUTE, RequestMethod.POST, "/pixin");
            networkManager.configureRoute(PIX_OUT_ROUTE, RequestMethod.POST, "/pixout");
            networkManager.configureRoute(PIX_WITHDRAW_ROUTE, RequestMethod.POST, "/wdrequest");
            networkManager.configureRoute(PIX_CONSUME_TICKET_ROUTE, RequestMethod.POST, "/consumeticket");
            networkManager.configureRoute(PIX_CHECK_SYNC_ROUTE, RequestMethod.POST, "/checksync");
            networkManager.configureRoute(PIX_SYNC_BALANCE_ROUTE, RequestMethod.POST, "/syncbalance");
            networkManager.configureRoute(PIX_TRANSACTION_HISTORY_ROUTE, RequestMethod.GET, "/history/{machineId}");
            // Registered without placeholders because they are only turned into base URLs here.
            networkManager.configureRoute(PIX_SYNC_ADD_CASH_BASE_URL_ROUTE, RequestMethod.GET, "/bill_inserted");
            networkManager.configureRoute(PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE, RequestMethod.GET, "/bill_stacked");
            networkManager.configureRoute(PIX_SYNC_CASHOUT_BASE_URL_ROUTE, RequestMethod.GET, "/print_voucher");
            networkManager.configureRoute(PIX_CONSUME_TICKET_BASE_URL_ROUTE, RequestMethod.GET, "/consume_ticket");
            networkManager.configureRoute(PIX_CONSUME_TICKET_WITH_ID_BASE_URL_ROUTE, RequestMethod.GET, "/consume_ticket_id");
        }

        /// <summary>
        /// Can be called again later to point the main endpoint elsewhere. Surrounding whitespace
        /// is trimmed before /pt is appended, so a stored value with a trailing space still gives a
        /// clean base. A null argument throws on Trim.
        /// </summary>
        public void changeServerUrl(string serverURL)
        {
            networkManager.configureEndpoint(SERVER_ENDPOINT, serverURL.Trim() + "/pt");
        }

        /// <summary>
        /// Stores the URL as given, without trimming or a suffix.
        /// </summary>
        public void changePixServerUrl(string pixServerURL)
        {
            networkManager.configureEndpoint(PIX_SERVER_ENDPOINT, pixServerURL);
        }

        /// <summary>
        /// Fills status and meters into the caller's EnrollmentData, with ENROLLED as the meter
        /// reason, and stores it in Cabinet.model.currentEnrollmentBeingProcessed before sending.
        /// The Guid from CALL is discarded.
        /// </summary>
        public void enroll(EnrollmentData data)
        {
            data.status = new CabinetStatusAnswer();
            data.status.fillData(Cabinet.HAL, true);
            data.meters = new CabinetMeterAnswer();
            data.meters.fillMeters(Cabinet.ramManager.Meters);
            data.meters.reason = NDConst.MeterReason.ENROLLED.ToString();
            Cabinet.model.currentEnrollmentBeingProcessed = data;
            networkManager.CALL<ResponseWithAnswer<EnrollAnswer>>(SERVER_ENDPOINT, ENROLL_ROUTE, null, null, null,
                Jsonable.asJson(data), 2, 5000, 100000);
        }

        /// <summary>
        /// Sends the cabinet status together with four message type names and returns CALL's Guid.
        /// </summary>
        public Guid activate()
        {
            var status = new CabinetStatusAnswer();
            status.fillData(Cabinet.HAL, true);
            var data = new ActivateData(status, new[]
            {
                "com.telbeno.common.messages.nd.TerminalDisable",
                "com.telbeno.common.messages.nd.RequestSoftwareCommand",
                "com.telbeno.common.messages.nd.SoftwareCommand",
                "com.telbeno.common.messages.nd.GenericNotification"
            });
            return networkManager.CALL<ResponseWithAnswer<ActivateAnswer>>(
                SERVER_ENDPOINT, ACTIVATE_ROUTE, null, null, null, Jsonable.asJson(data),
                    2, 5000, 100000);
        }

        /// <summary>
        /// Delegates to the manager, which handles the requests that the other methods queue
        /// through CALL.
        /// </summary>
        public void processRequests()
        {
            networkManager.processRequests();
        }

        /// <summary>
        /// Like most main-server calls here, it sends no body and puts Cabinet.model.session_token
        /// in the path.
        /// </summary>
        public void keepalive()
        {
            networkManager.CALL<Response>(SERVER_ENDPOINT, KEEP_ALIVE_ROUTE,
                new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// Posts a freshly filled status as the body; the Guid from CALL is discarded.
        /// </summary>
        public void setStatusDeprecated()
        {
            var status = new CabinetStatusAnswer();
            status.fillData(Cabinet.HAL, true);

            networkManager.CALL<Response>(SERVER_ENDPOINT, SET_STATUS_ROUTE,
                new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, Jsonable.asJson(status), 2, 5000, 100000);
        }

        public Guid getTerminalDisable()
        {
            return networkManager.CALL<ResponseWithAnswer<TerminalDisableAnswer>>(SERVER_ENDPOINT,
                GET_TERM_DISABLE_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        public Guid getSiteConfig()
        {
            return networkManager.CALL<ResponseWithAnswer<SiteConfigAnswer>>(SERVER_ENDPOINT,
                GET_SITE_CONFIG_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        public Guid getCurrentSession()
        {
            return networkManager.CALL<ResponseWithAnswer<CabinetSessionAnswer>>(SERVER_ENDPOINT,
                GET_CURRENT_SESSION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// Passes 0, 9800, 9800 as CALL's last three arguments instead of the 2, 5000, 100000 that
        /// most methods use; voucherInserted does the same.
        /// </summary>
        public Guid billInserted(string billValue, string guidValue)
        {
            return networkManager.CALL<Response>(SERVER_ENDPOINT, BILL_INSERTED_ROUTE,
                new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token }, { "bill_value", billValue },
                    { "guid", guidValue }
                },
                null, null, null, 0, 9800, 9800);
        }

        /// <summary>
        /// Expects the session answer type, while billInserted expects a plain Response.
        /// </summary>
        public Guid billStacked(string billValue, string guidValue)
        {
            return networkManager.CALL<ResponseWithAnswer<CabinetSessionAnswer>>(SERVER_ENDPOINT,
                BILL_STACKED_ROUTE, new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token }, { "bill_value", billValue },
                    { "guid", guidValue }
                },
                null, null, null, 2, 5000, 100000);
        }

        public Guid voucherInserted(long barcode)
        {
            return networkManager.CALL<ResponseWithAnswer<VoucherRecordAnswer>>(SERVER_ENDPOINT,
                VOUCHER_INSERTED_ROUTE, new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token }, { "barcode", Convert.ToString(barcode) },
                }, null, null, null, 0, 9800, 9800);
        }

        /// <summary>
        /// The flag goes into the path as "1" for true and "0" for false.
        /// </summary>
        public Guid voucherStacked(bool stacked, long barcode)
        {
            return networkManager.CALL<ResponseWithAnswer<CabinetSessionAnswer>>(SERVER_ENDPOINT,
                VOUCHER_STACKED_ROUTE, new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token },
                    { "stacked", stacked ? "1" : "0" }, { "barcode", Convert.ToString(barcode) }
                },
                null, null, null, 2, 5000, 100000);
        }

        public Guid getNextVoucher()
        {
            return networkManager.CALL<ResponseWithAnswer<long>>(SERVER_ENDPOINT, GET_NEXT_VOUCHER_ROUTE,
                new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// Uses the sessionToken argument instead of Cabinet.model.session_token and stamps the
        /// body with the current GlobalClock time.
        /// </summary>
        public Guid sendPrintTicketConfirmation(string sessionToken, long barcode, int amount)
        {
            var body = new PrintVoucherData { barcode = barcode, amount = amount, printed = GlobalClock.NowAsTimestamp() };

            return networkManager.CALL<ResponseWithAnswer<CabinetSessionAnswer>>(SERVER_ENDPOINT,
                PRINT_VOUCHER_ROUTE, new Dictionary<string, string> { { "session_token", sessionToken } },
                null, null, Jsonable.asJson(body), 2, 5000, 100000);
        }

        public Guid lobbyInformation()
        {
            return networkManager.CALL<ResponseWithAnswer<LobbyInformationAnswer>>(SERVER_ENDPOINT,
                LOBBY_INFORMATION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// title fills the {title} segment of the path next to the session token.
        /// </summary>
        public Guid gameInformation(string title)
        {
            return networkManager.CALL<ResponseWithAnswer<GameInformationAnswer>>(SERVER_ENDPOINT,
                GAME_INFORMATION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token }, { "title", title} },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// Passes 32000 as the last CALL argument, where consumeTicketId passes 100000.
        /// </summary>
        public Guid consumeTicket(PlayTicketData data)
        {
            return networkManager.CALL<ResponseWithAnswer<GamePlayResultsAnswer>>(SERVER_ENDPOINT,
                CONSUME_TICKET_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token }, { "game_id", data.gameId }, { "guid", data.guid.ToString() } },
                null, null, null, 2, 5000, 32000);
        }
        
        /// <summary>
        /// When requestedTicketId has no value, the ticket_id entry is still added, with a null
        /// value.
        /// </summary>
        public Guid consumeTicketId(PlayTicketData data)
        {
            return networkManager.CALL<ResponseWithAnswer<GamePlayResultsAnswer>>(SERVER_ENDPOINT,
                CONSUME_TICKET_ID_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token }, { "game_id", data.gameId }, { "guid", data.guid.ToString() }, { "ticket_id", data.requestedTicketId.HasValue ? data.requestedTicketId.Value.ToString() : null } },
                null, null, null, 2, 5000, 100000);
        }

        public Guid getSiteStatus()
        {
            return networkManager.CALL<ResponseWithAnswer<SiteStatusMsgAnswer>>(SERVER_ENDPOINT,
                GET_SITE_STATUS_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// guidValue is already a string, so ToString returns it unchanged.
        /// </summary>
        public Guid autoplayAddCash(string billValue, string guidValue)
        {
            return networkManager.CALL<Response>(SERVER_ENDPOINT, AUTOPLAY_ADD_CASH_ROUTE,
                new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token }, { "bill_value", billValue },
                    { "guid", guidValue.ToString() }
                }, null, null, null, 2, 5000, 100000);
        }

        public Guid autoplayAddCashStacked(string billValue, string guidValue)
        {
            return networkManager.CALL<ResponseWithAnswer<CabinetSessionAnswer>>(SERVER_ENDPOINT,
                AUTOPLAY_ADD_CASH_STACKED_ROUTE, new Dictionary<string, string>
                {
                    { "session_token", Cabinet.model.session_token }, { "bill_value", billValue },
                    { "guid", guidValue }
                },
                null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// The dictionary is serialized as the JSON body rather than passed as route parameters, so
        /// the body is a flat object with a hardwareID key. The answer is read directly as
        /// PixInstallAnswer, not wrapped in ResponseWithAnswer.
        /// </summary>
        public Guid pixInstall()
        {
            var routeParams = new Dictionary<string, string>
            {
                { "hardwareID", Cabinet.model.getPixHardwareID }
            };

            return networkManager.CALL<PixInstallAnswer>(PIX_SERVER_ENDPOINT,
                    PIX_INSTALATION_ROUTE, null, null,
                    null, Jsonable.asJson(routeParams),
                    2, 5000, 100000);
        }

        /// <summary>
        /// Sends the hardware ID together with pixTerminalID from the model, so that value must
        /// already be set.
        /// </summary>
        public Guid pixAuth()
        {
            var routeParams = new Dictionary<string, string>
            {
                { "hardwareID", Cabinet.model.getPixHardwareID },
                { "terminalID", Cabinet.model.pixTerminalID.Value }
            };

            return networkManager.CALL<PixAuthAnswer>(PIX_SERVER_ENDPOINT,
                    PIX_AUTH_ROUTE, null, null,
                    null, Jsonable.asJson(routeParams),
                    2, 5000, 100000);
        }

        /// <summary>
        /// Sends only the Pix token currently held in Cabinet.model.
        /// </summary>
        public Guid pixKeepAlive()
        {
            var routeParams = new Dictionary<string, string>()
            {
                { "token", Cabinet.model.pixToken }
            };

            return networkManager.CALL<PixKeepAliveAnswer>(PIX_SERVER_ENDPOINT,
                    PIX_KEEP_ALIVE_ROUTE, null, null, 
                    null, Jsonable.asJson(routeParams),
                    2, 5000, 100000);
        }

        /// <summary>
        /// Same body shape as pixKeepAlive, holding only the Pix token.
        /// </summary>
        public Guid pixGetBalance()
        {
            var routeParams = new Dictionary<string, string>
            {
                { "token", Cabinet.model.pixToken }
            };

            return networkManager.CALL<PixGetBalanceAnswer>(PIX_SERVER_ENDPOINT,
                    PIX_GET_BALANCE_ROUTE, null, null,
                    null, Jsonable.asJson(routeParams),
                    2, 5000, 100000);
        }
        
        /// <summary>
        /// Builds one body giving the Pix server the main-server URL that consumes the ticket, the
        /// current-session URL, the bet details and the cash route bundle. Passes 0 rather than 2
        /// as the seventh CALL argument.
        /// </summary>
        public Guid pixConsumeTicket(PlayTicketData ticketData)
        {
            NetworkRoute pixConsumeRoute;
            // A requested ticket id selects the consume_ticket_id base URL; otherwise the plain
            // consume_ticket base URL is used.
            if (ticketData.requestedTicketId.HasValue)
                pixConsumeRoute = Cabinet.network.networkManager.getRouteFor(PIX_CONSUME_TICKET_WITH_ID_BASE_URL_ROUTE, null);
            else
                pixConsumeRoute = Cabinet.network.networkManager.getRouteFor(PIX_CONSUME_TICKET_BASE_URL_ROUTE, null);
            
            var pixConsumeRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixConsumeRoute);
            // The session route is resolved with the token filled in, so the resulting URL carries
            // the current session token.
            var currentSessionRoute = Cabinet.network.networkManager.getRouteFor(GET_CURRENT_SESSION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } });
            var currentSessionRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, currentSessionRoute);
            var playTicketCall = new PixConsumeTicketCall(
                Cabinet.model.serial_number.Value, pixConsumeRouteURL, Cabinet.model.session_token, currentSessionRouteURL, ticketData.gameId, ticketData.guid.ToString(), ticketData.requestedTicketId.HasValue ? ticketData.requestedTicketId.Value.ToString() : null);

            // Wager and game code come from the ticket; validacao is fixed at 0.
            var pixMakeBetWinCall = new PixMakeBetWinCall(
                Cabinet.model.pixToken, ticketData.wager, ticketData.gameCode, 0);
            
            // These base routes resolve against the main server endpoint, not the Pix one.
            NetworkRoute pixSyncRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_BASE_URL_ROUTE, null);
            var cashInRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncRoute);
            NetworkRoute pixSyncStackedRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE, null);
            var cashInStackedRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncStackedRoute);
            NetworkRoute pixSyncCashoutRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_CASHOUT_BASE_URL_ROUTE, null);
            var cashOutRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncCashoutRoute);
            playTicketCall.routeDto.cashInRoute = cashInRouteURL;
            playTicketCall.routeDto.cashInStackedRoute = cashInStackedRouteURL;
            playTicketCall.routeDto.cashOutRoute = cashOutRouteURL;
            playTicketCall.routeDto.sessionToken = Cabinet.model.session_token;
            // A new Guid is made on each call, so two calls for the same ticket carry different
            // bill Guids.
            playTicketCall.routeDto.billGuid = Guid.NewGuid().ToString();

            playTicketCall.makeBetWinCall = pixMakeBetWinCall;

            return networkManager.CALL<ResponseWithAnswer<PixGamePlayResultsAnswer>>(PIX_SERVER_ENDPOINT,
                PIX_CONSUME_TICKET_ROUTE, null, null, null, Jsonable.asJson(playTicketCall), 0, 5000, 100000);
        }

        /// <summary>
        /// Sends the Pix amount with the credit meter as it stands now, plus a voucher snapshot
        /// (next voucher token as barcode, credit meter as amount, current time) serialized into
        /// the json field.
        /// </summary>
        public Guid pixIn(int pixValue, int status, int validacao)
        {
            NetworkRoute pixSyncRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_BASE_URL_ROUTE, null);
            var cashInRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncRoute);
            NetworkRoute pixSyncStackedRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE, null);
            var cashInStackedRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncStackedRoute);
            NetworkRoute pixSyncCashoutRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_CASHOUT_BASE_URL_ROUTE, null);
            var cashOutRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncCashoutRoute);
            
            var voucherData = new PrintVoucherData
            {
                barcode = Cabinet.model.nextVoucherToken.Value,
                amount = Cabinet.model.credit_meter,
                printed = GlobalClock.NowAsTimestamp()
            };
            
            // With pixValue 1000 and credit_meter 250, this sends value 1000 and currentCredits
            // 250, and the voucher amount is also 250.
            var routesParams = new PixInCall(Cabinet.model.serial_number.Value, Cabinet.model.pixToken, pixValue, status, validacao, Cabinet.model.credit_meter);
            routesParams.routes.cashInRoute = cashInRouteURL;
            routesParams.routes.cashInStackedRoute = cashInStackedRouteURL;
            routesParams.routes.cashOutRoute = cashOutRouteURL;
            routesParams.routes.sessionToken = Cabinet.model.session_token;
            routesParams.routes.billGuid = Guid.NewGuid().ToString();
            routesParams.json = Jsonable.asJson(voucherData);

            return networkManager.CALL<ResponseWithAnswer<PixInAnswer>>(PIX_SERVER_ENDPOINT,
                    PIX_IN_ROUTE, null, null,
                    null, Jsonable.asJson(routesParams),
                    2, 5000, 100000);
        }

        /// <summary>
        /// The amount is not a parameter: value, currentCredits and the voucher amount all read
        /// credit_meter, so with credit_meter 500 each of them is 500.
        /// </summary>
        public Guid pixOut(int validacao)
        {
            var pixValue = Cabinet.model.credit_meter;
            
            NetworkRoute pixSyncRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_BASE_URL_ROUTE, null);
            var cashInRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncRoute);
            NetworkRoute pixSyncStackedRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE, null);
            var cashInStackedRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncStackedRoute);
            NetworkRoute pixSyncCashoutRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_CASHOUT_BASE_URL_ROUTE, null);
            var cashOutRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncCashoutRoute);

            var voucherData = new PrintVoucherData
            {
                barcode = Cabinet.model.nextVoucherToken.Value,
                amount = Cabinet.model.credit_meter,
                printed = GlobalClock.NowAsTimestamp()
            };
            
            var routesParams = new PixOutCall(Cabinet.model.serial_number.Value, Cabinet.model.pixToken, pixValue, validacao, Cabinet.model.credit_meter);
            routesParams.routes.cashInRoute = cashInRouteURL;
            routesParams.routes.cashInStackedRoute = cashInStackedRouteURL;
            routesParams.routes.cashOutRoute = cashOutRouteURL;
            routesParams.routes.sessionToken = Cabinet.model.session_token;
            routesParams.routes.billGuid = Guid.NewGuid().ToString();
            routesParams.json = Jsonable.asJson(voucherData);

            return networkManager.CALL<ResponseWithAnswer<PixOutAnswer>>(PIX_SERVER_ENDPOINT,
                PIX_OUT_ROUTE, null, null,
                null, Jsonable.asJson(routesParams),
                2, 5000, 100000);
        }

        /// <summary>
        /// Asks to withdraw the whole credit meter; unlike pixOut, it sends no routes or voucher.
        /// </summary>
        public Guid pixWithdraw()
        {
            var routeParams = new PixWithdrawCall()
            {
                token = Cabinet.model.pixToken,
                value = Cabinet.model.credit_meter
            };

            return networkManager.CALL<ResponseWithAnswer<PixWithdrawAnswer>>(PIX_SERVER_ENDPOINT,
                    PIX_WITHDRAW_ROUTE, null, null,
                    null, Jsonable.asJson(routeParams),
                    2, 5000, 100000);
        }

        /// <summary>
        /// Here the dictionary is passed as route parameters, so the serial number fills
        /// {machineId} in the GET path and no body is sent.
        /// </summary>
        public Guid pixGetTransactionHistory()
        {
            var routeParams = new Dictionary<string, string>()
            {
                { "machineId", Cabinet.model.serial_number.Value }
            };

            return networkManager.CALL<PixHistoryAnswer>(PIX_SERVER_ENDPOINT,
                    PIX_TRANSACTION_HISTORY_ROUTE, routeParams,
                    null, null, null, 2, 5000, 100000);
        }

        /// <summary>
        /// Sends the machine serial, the Pix token and the resolved current-session URL; the answer
        /// is read as a plain Response.
        /// </summary>
        public Guid pixCheckSync()
        {
            var currentSessionRoute = Cabinet.network.networkManager.getRouteFor(GET_CURRENT_SESSION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } });
            var currentSessionRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, currentSessionRoute);
            var body = new CheckSyncDTO(Cabinet.model.serial_number.Value, currentSessionRouteURL, Cabinet.model.pixToken);
            return networkManager.CALL<Response>(PIX_SERVER_ENDPOINT, PIX_CHECK_SYNC_ROUTE, null, null, null,
                       Jsonable.asJson(body), 2, 5000, 100000);
        }
        
        /// <summary>
        /// Builds the same route bundle and voucher snapshot as pixIn, on a body that also carries
        /// the current-session URL.
        /// </summary>
        public Guid pixSyncBalance()
        {
            var currentSessionRoute = Cabinet.network.networkManager.getRouteFor(GET_CURRENT_SESSION_ROUTE, new Dictionary<string, string> { { "session_token", Cabinet.model.session_token } });
            var currentSessionRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, currentSessionRoute);
            var body = new PixSyncBalanceDto(Cabinet.model.serial_number.Value, currentSessionRouteURL, Cabinet.model.pixToken);
            
            NetworkRoute pixSyncRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_BASE_URL_ROUTE, null);
            var cashInRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncRoute);
            NetworkRoute pixSyncStackedRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_ADD_CASH_STACKED_BASE_URL_ROUTE, null);
            var cashInStackedRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncStackedRoute);
            NetworkRoute pixSyncCashoutRoute = Cabinet.network.networkManager.getRouteFor(PIX_SYNC_CASHOUT_BASE_URL_ROUTE, null);
            var cashOutRouteURL = networkManager.getUrlFor(SERVER_ENDPOINT, pixSyncCashoutRoute);

            var voucherData = new PrintVoucherData
            {
                barcode = Cabinet.model.nextVoucherToken.Value,
                amount = Cabinet.model.credit_meter,
                printed = GlobalClock.NowAsTimestamp()
            };
            
            body.routes.cashInRoute = cashInRouteURL;
            body.routes.cashInStackedRoute = cashInStackedRouteURL;
            body.routes.cashOutRoute = cashOutRouteURL;
            body.routes.sessionToken = Cabinet.model.session_token;
            body.routes.billGuid = Guid.NewGuid().ToString();
            // The voucher is serialized on its own first, so it reaches the Pix server as a string
            // inside the outer JSON.
            body.json = Jsonable.asJson(voucherData);
            
            return networkManager.CALL<Response>(PIX_SERVER_ENDPOINT, PIX_SYNC_BALANCE_ROUTE, null, null, null,
                Jsonable.asJson(body), 2, 5000, 100000);
        }
    }
}
