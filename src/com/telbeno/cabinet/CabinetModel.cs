/*
 * Holds the cabinet's shared state: identity, PIX, ticket, voucher and settings values kept in
 * NVRAM and registry wrappers, plus in-memory session data such as credits, tokens and the current
 * play. Several members read the global Cabinet.model and Cabinet.status rather than their own
 * instance, so they assume the instance stored there is the one in use. Setters for credits,
 * jackpot lock, PIX token and the carousel flag have side effects: they dispatch FSM events, enter
 * or exit hardware contexts, write persisted flags, set the keep-alive flag or fire a callback.
 * CabinetStatus, CabinetIssues and CabinetDisableReason are small status records. CabinetUtils
 * fills registry values from build data. ChecksumUtil builds a combined checksum from the
 * addressables catalog's bundle names and the application's checksum.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

using com.telbeno.common.log;

using com.telbeno.cabinet.fsm;
using com.telbeno.hardware;
using static com.telbeno.cabinet.io.Persistence;
using com.telbeno.common.utils;
using com.telbeno.common.meters;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using com.telbeno.common.network;
using com.telbeno.common.clock;

namespace com.telbeno.cabinet
{
    public class CabinetModel : Jsonable
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetModel));

        /// <summary>
        /// Each identity string pairs a display name with a SecureStorageKey;
        /// updateRegistryApplicationData rewrites app_name, version and deploy from the running
        /// build on each call.
        /// </summary>
        public PersistedInNVRAMandRegistryString app_name = new PersistedInNVRAMandRegistryString("App Name", SecureStorageKey.APP_NAME);
        public PersistedInNVRAMandRegistryString version = new PersistedInNVRAMandRegistryString("Version", SecureStorageKey.VERSION);
        public PersistedInNVRAMandRegistryString serial_number = new PersistedInNVRAMandRegistryString("Serial Number", SecureStorageKey.SERIAL);
        public PersistedInNVRAMandRegistryString alias = new PersistedInNVRAMandRegistryString("Alias", SecureStorageKey.ALIAS);
        public PersistedInNVRAMandRegistryString security_key = new PersistedInNVRAMandRegistryString("Security Key", SecureStorageKey.SECURITY_KEY);
        public PersistedInNVRAMandRegistryString serverUrl = new PersistedInNVRAMandRegistryString("Server", SecureStorageKey.SERVER);
        public PersistedInNVRAMandRegistryString deploy = new PersistedInNVRAMandRegistryString("Deploy", SecureStorageKey.DEPLOY);

        // Pix state
        public PersistedInRegistryString pixServerURL = new PersistedInRegistryString("Pix Server URL");
        public PersistedInRegistryBool pixForceInstall = new PersistedInRegistryBool("Pix Force Install");
        /// <summary>
        /// An empty terminal ID is what makes IsPixInstalled false; PixUninstall clears it.
        /// </summary>
        public PersistedInNVRAMandRegistryString pixTerminalID = new PersistedInNVRAMandRegistryString("Pix terminal ID", SecureStorageKey.PIX_TERMINAL_ID);
        /// <summary>
        /// Filled on first read of getPixHardwareID, so it stays empty until that getter runs.
        /// </summary>
        public PersistedInNVRAMandRegistryString pixHardwareID = new PersistedInNVRAMandRegistryString("Pix hardware ID", SecureStorageKey.PIX_HARDWARE_ID);

        public PersistedInNVRAMandRegistryString bundlesURLSentByServer = new PersistedInNVRAMandRegistryString("Bundles URL Sent By Server", SecureStorageKey.BUNDLES_URL_SENT_BY_SERVER);
        /// <summary>
        /// Holds the build's bundle base URLs joined with commas, for example "a,b" for two
        /// entries, as written by updateRegistryApplicationData.
        /// </summary>
        public PersistedInNVRAMandRegistryString bundlesDownloadURLs = new PersistedInNVRAMandRegistryString("Bundles Download URLs", SecureStorageKey.BUNDLES_URL);
        public PersistedInRegistryInteger currentDownloadUrlIndex = new PersistedInRegistryInteger("0");
        public PersistedInNVRAMandRegistryLong nextVoucherToken = new PersistedInNVRAMandRegistryLong("Next Voucher Token", SecureStorageKey.NEXT_VOUCHER_TOKEN);
        public PersistedInNVRAMandRegistryLong nextJackpotVoucherToken = new PersistedInNVRAMandRegistryLong("Next Jackpot Voucher Token", SecureStorageKey.NEXT_JACKPOT_TOKEN);
        public PersistedInNVRAMandRegistryString pendingSession = new PersistedInNVRAMandRegistryString("Pending Session", SecureStorageKey.PENDING_SESSION);
        public PersistedInNVRAMandRegistryObject<GamePlaySummary> lastPlaySummary = new PersistedInNVRAMandRegistryObject<GamePlaySummary>("Last Play Summary", SecureStorageKey.LAST_PLAY_SUMMARY);
        public PersistedInNVRAMandRegistryString lastDropTime = new PersistedInNVRAMandRegistryString("Last Drop Time", SecureStorageKey.LAST_DROP_TIME);
        /// <summary>
        /// hasPendingTicket pairs each of these confirmation flags with its ticket holder: the
        /// cashout flag goes with lastCashoutTicketPrinted and the jackpot flag with
        /// lastJackpotTicketPrinted.
        /// </summary>
        public PersistedInNVRAMandRegistryBool lastTicketPrintedConfirmedInServer = new PersistedInNVRAMandRegistryBool("Last Ticket Confirmed In Server", SecureStorageKey.TICKET_CONFIRMED_IN_SERVER);
        public PersistedInNVRAMandRegistryBool lastJackpotTicketPrintedConfirmedInServer = new PersistedInNVRAMandRegistryBool("Last Cashout Ticket Confirmed In Server", SecureStorageKey.JACKPOT_TICKET_CONFIRMED_IN_SERVER);
        public PersistedInNVRAMandRegistryBool lastCashoutTicketPrintedConfirmedInServer = new PersistedInNVRAMandRegistryBool("Last Jackpot Ticket Confirmed In Server", SecureStorageKey.CASHOUT_TICKET_CONFIRMED_IN_SERVER);
        public PersistedInNVRAMandRegistryBool pendingSessionPostTicketConfirmation = new PersistedInNVRAMandRegistryBool("Pending Session After pending Ticket Confirmation", SecureStorageKey.PENDING_SESSION_POST_TICKET_CONFIRMATION);
        /// <summary>
        /// Written by the jackpotLocked setter on every assignment, so it mirrors the in-memory
        /// lock in persistent storage.
        /// </summary>
        public PersistedInNVRAMandRegistryBool pendingJackpotTicketPrint = new PersistedInNVRAMandRegistryBool("Pending Jackpot Ticket Ticket", SecureStorageKey.PENDING_JACKPOT_TICKET_PRINT);
        
        /// <summary>
        /// Derived by CabinetUtils.UpdateEnrolledFlag from serial_number and security_key rather
        /// than set directly.
        /// </summary>
        public PersistedInRegistryBool enrolled = new PersistedInRegistryBool("Enrolled");
        public PersistedInRegistryInteger currentIdLog = new PersistedInRegistryInteger("Current Log Id");
        public PersistedInRegistryBool metersInitialized = new PersistedInRegistryBool("Meters Initialized");
        
        public PersistedInPilotSettingsRegistryString profile = new PersistedInPilotSettingsRegistryString("Profile", true);
        public PersistedInPilotSettingsRegistryBoolean mouseVisible = new PersistedInPilotSettingsRegistryBoolean("Mouse Visible", false, true);
        public PersistedInPilotSettingsRegistryBoolean audioCheck = new PersistedInPilotSettingsRegistryBoolean("Audio Check", false, true);
        public PersistedInPilotSettingsRegistryString bezelLightsSettings = new PersistedInPilotSettingsRegistryString("Bezel Ligths Settings", false);
        public PersistedInPilotSettingsRegistryBoolean persistDoorCloseTiltNotification = new PersistedInPilotSettingsRegistryBoolean("Persist Door Close Tilt Notification", false, true);
        public PersistedInRegistryBool debugStatsEnabled = new PersistedInRegistryBool("Debug Status Enabled");
        public PersistedInRegistryList<String> currentGamesAllowed = new PersistedInRegistryList<string>("Current Games Allowed");
        /// <summary>
        /// Defaults to 2000 milliseconds when nothing is stored.
        /// </summary>
        public PersistedInRegistryInteger debugStatsIntervalMilisseconds = new PersistedInRegistryInteger("Debug Status Interval between calls in milisseconds", 2000);

        public PersistedInPilotSettingsHardwareRegistryObject<SimpleCabinetHAL.HALOverride> halDefault = new PersistedInPilotSettingsHardwareRegistryObject<SimpleCabinetHAL.HALOverride>("HAL Default");
        public PersistedInPilotSettingsHardwareRegistryObject<SimpleCabinetHAL.HALOverride> halOverride = new PersistedInPilotSettingsHardwareRegistryObject<SimpleCabinetHAL.HALOverride>("HAL Override");
        
        public PersistedInRegistryInteger serverURLDiscoveryPort = new PersistedInRegistryInteger("Server URL Discovery Port", 1781);

        // Non serializable properties, temporary data
        public BillState autoplayBillState = null;
        public GameDefinition[] gamesDefinitions;
        /// <summary>
        /// These holders are replaced by setting their Value, not by swapping the holder object, so
        /// every reader that holds the holder sees the change.
        /// </summary>
        public TicketInfoHolder lastTicketPrinted = new TicketInfoHolder();
        public TicketInfoHolder lastJackpotTicketPrinted = new TicketInfoHolder();
        public TicketInfoHolder lastCashoutTicketPrinted = new TicketInfoHolder();
        public TicketDropInfoHolder lastDropTicketPrinted = new TicketDropInfoHolder();
        public BillStateHolder currentBillState = new BillStateHolder();
        public string[] currentCachedBundles;
        /// <summary>
        /// currentSiteConfig is the persisted copy of the site configuration, while siteConfig
        /// below is an in-memory instance created empty at construction.
        /// </summary>
        public PersistedInNVRAMandRegistryObject<SiteConfigAnswer> currentSiteConfig = new PersistedInNVRAMandRegistryObject<SiteConfigAnswer>("Site Config", SecureStorageKey.CURRENT_SITE_CONFIG);
        public GamePlayResultsAnswer lastPlay = null;
        public SiteConfigAnswer siteConfig = new SiteConfigAnswer();
        public SiteStatusMsgAnswer siteStatus = new SiteStatusMsgAnswer();
        public string currentChecksum = "";

        public PersistedInRegistryFloat alarmVolume = new PersistedInRegistryFloat("Alarm Volume", 1f);
        public PersistedInRegistryInteger checkRTCClockSkewTimeInMillis = new PersistedInRegistryInteger("Check RTC Clock Skew Time In Millis", 100);

        public PersistedInRegistryInteger gameRecallAdapter = new PersistedInRegistryInteger("GameRecall Adapter", 0);
        public PersistedInRegistryInteger gameRecallMonitor = new PersistedInRegistryInteger("GameRecall Monitor", 0);
        public PersistedInRegistryString gameRecallMode = new PersistedInRegistryString("GameRecall Mode");
        public PersistedInRegistryBool videoDeckEnabled = new PersistedInRegistryBool("Video Deck Enabled", true);
        public PersistedInNVRAMandRegistryString harddiskManufacturerSerial = new PersistedInNVRAMandRegistryString("Harddisk Manufacturer serial", SecureStorageKey.HARDDISK_MANUFACTURER_SERIAL);
        public PersistedInRegistryBool enabledHarddiskSerialCheckRemoveLater = new PersistedInRegistryBool("Temporary Flag");
        
        public bool isSendingLogs = false;
        /// <summary>
        /// Backing store for credit_meter, in cents, as shown by the MoneyUtils.centsToDollarString
        /// calls that format it.
        /// </summary>
        private int _credit_meter = 0;
        public int id_site;
        public int id_gaming_device_installation;
        public PlayTicketData currentPlay = null;
        public long startGameplayTimestamp;
        public DateTime? cashinStartTime = null;
        public DateTime? timestampFirstAttempConfirmBillVoucherStackedInServer = null;
        public EnrollmentData currentEnrollmentBeingProcessed = null;
        private bool _jackpotLocked = false;
        public PersistedInRegistryInteger noCashLEDLightColor = new PersistedInRegistryInteger("No Cash LED Light Color", 0);
        public PersistedInRegistryInteger withCashLEDLightColor = new PersistedInRegistryInteger("With Cash LED Light Color", 2);
        public PersistedInRegistryInteger rotateLEDLightsFrequency = new PersistedInRegistryInteger("Rotate LED Light Frequency", 0);
        public bool performingEndOfDayCashout = false;
        public bool playLocked = false;
        public bool executeEnrollment = false;
        public bool dropRequested = false;
        public bool completeActivationSucceeded = false;
        public bool completeCashoutSoundPendingPlay = false;
        public bool isJackpotConfirmedByUser = false;
        public bool isJackpotProcessingAutomatically = false;
        /// <summary>
        /// True when a cashout or jackpot ticket holder has a value that the server has not yet
        /// confirmed. For example, a printed cashout ticket with its confirmation flag false gives
        /// true even if the jackpot side is clear. It reads Cabinet.model, not this instance.
        /// </summary>
        public bool hasPendingTicket {
            get
            {
                return (Cabinet.model.lastCashoutTicketPrinted.Value != null && !Cabinet.model.lastCashoutTicketPrintedConfirmedInServer.Value)
                    || (Cabinet.model.lastJackpotTicketPrinted.Value != null && !Cabinet.model.lastJackpotTicketPrintedConfirmedInServer.Value);
            }
        }

        // GameData dependent properties
        public int max_game_play_images;

        /// <summary>
        /// Clears the bill state of the shared Cabinet.model by setting the holder's Value to null;
        /// the holder object is kept.
        /// </summary>
        public void resetBillState()
        {
            BillState previousState = Cabinet.model.currentBillState.Value;
            Cabinet.model.currentBillState.Value = null;
        }

        /// <summary>
        /// siteStatus is created at construction, so this checks its inner siteStatus field, which
        /// becomes non-null once a status has been received.
        /// </summary>
        public bool siteStatusInitialized()
        {
            return siteStatus.siteStatus != null;
        }

        /// <summary>
        /// Acts only when the amount changes. It sets credit_meter, which logs it, then sends
        /// CREDITS_UPDATED with the new amount to the game FSM, then writes a historical entry. For
        /// 250 cents that entry is "CASH CHANGE TO " followed by the upper-cased dollar string.
        /// Setting the same value again sends no event.
        /// </summary>
        public void updateCredits(int credits)
        {
            if (credits != Cabinet.model.credit_meter)
            {
                Cabinet.model.credit_meter = credits;
                Cabinet.gameFSM.DispatchEventInStates(GameEventType.CREDITS_UPDATED, credits);
                LogHelper.saveHistoricalLog("CASH CHANGE TO " + MoneyUtils.centsToDollarString(credits).ToUpper());
            }
        }

        public String pos_website_url;
        public bool pixKeepAliveStatusActive = false;
        public bool executeAutoCahout = false;
        #region PIX helpers

        public float autoCarrousellTimer = 120;
        private List<string> currentAvaliableGames = new List<string> ();
        public Action onCarrousellActivated;
        private bool executeAutoCarrousel = false;

        public int currentSelectedGameIndex { get; set; }
        /// <summary>
        /// A supplied index is assigned first and then incremented, so passing 1 selects 2. The
        /// index wraps to 0 once it reaches the list count: with 3 games, 2 becomes 3 and then 0.
        /// An empty list gives 0.
        /// </summary>
        public void UpdateCurrentSelectedGameIndex(int? newIndex = null)
        {
            if (newIndex != null)
            {
                currentSelectedGameIndex = newIndex.Value;
            }

            currentSelectedGameIndex++;

            if (currentSelectedGameIndex >= currentAvaliableGames.Count) 
            {
                currentSelectedGameIndex = 0;
            }
        }
        public List<string> CurrentAvaliableGames
        {
            get => currentAvaliableGames;
            // The selection resets to 0 only when the new list differs in content or order. An
            // identical list keeps the current index. The value must not be null, since
            // SequenceEqual throws on a null sequence.
            set
            {
                if (!currentAvaliableGames.SequenceEqual(value))
                {
                    // reset pointer to the beginning
                    currentSelectedGameIndex = 0;
                }
                currentAvaliableGames = value;
            }
        }
        /// <summary>
        /// Counts the persisted currentGamesAllowed list, not CurrentAvaliableGames, so the two
        /// counts can differ.
        /// </summary>
        public int TotalAvaiableGames
        {
            get
            {
                return Cabinet.model.currentGamesAllowed.Value.Count;
            }
        }

        public bool ExecuteAutoCarrousel
        {
            get => executeAutoCarrousel;
            // The callback fires on every assignment, including setting false or setting the same
            // value again.
            set
            {
                executeAutoCarrousel = value;
                onCarrousellActivated?.Invoke();
            }
        }

        /// <summary>
        /// Zeroes credits through updateCredits, so an event is sent only if credits were not
        /// already 0. Clearing the terminal ID makes IsPixInstalled false, and clearing the token
        /// makes IsPixAuthenticated false.
        /// </summary>
        public void PixUninstall()
        {
            updateCredits(0);
            pixTerminalID.Value = string.Empty;
            pixToken = string.Empty;
        }

        /// <summary>
        /// Leaves pixTerminalID as it is, so PIX stays installed but unauthenticated.
        /// </summary>
        public void PixClearToken()
        {
            pixToken = string.Empty;
        }
        
        public bool IsPixInstalled
        {
            get => !string.IsNullOrEmpty(pixTerminalID.Value);
        }

        public bool IsPixAuthenticated
        {
            get => !String.IsNullOrEmpty(pixToken);
        }
        #endregion

        public int credit_meter
        {
            get => _credit_meter;
            // Assigning here logs the amount but sends no FSM event; updateCredits is the path
            // that notifies the game FSM.
            set
            {
                _credit_meter = value;
                logger.DEBUG(LogCategory.META, "MODEL CREDITS ", MoneyUtils.centsToDollarString(value));
            }
        }

        /// <summary>
        /// False when siteStatus or its dropStatus is missing; true only when a drop status exists
        /// with id_quarter equal to 0.
        /// </summary>
        public bool quarterNotOpened()
        {
            return siteStatus != null && siteStatus.dropStatus != null && siteStatus.dropStatus.id_quarter == 0;
        }

        private const int DEFAULT_WAGER_VALUE = 100;
        /// <summary>
        /// Finds the first definition whose game_id matches. An unknown id returns
        /// DEFAULT_WAGER_VALUE of 100; a match returns its stored wager. gamesDefinitions must be
        /// set before the call, because FirstOrDefault throws on a null source.
        /// </summary>
        public int? wager(string gameId)
        {
            GameDefinition storedData = gamesDefinitions.FirstOrDefault(gd => gd.game_id == gameId);
            if (storedData == null)
            {
                logger.DEBUG(LogCategory.AUDIT, "Game definition not found, setting wager to default value");
                return DEFAULT_WAGER_VALUE;
            }

            return storedData.wager;
        }

        public bool jackpotLocked
        {
            get => _jackpotLocked;
            // Every assignment writes pendingJackpotTicketPrint and enters or exits the
            // JACKPOT_LOCKED hardware context, even when the value is unchanged. The getter reads
            // only the in-memory field, which starts false at construction whatever the persisted
            // flag holds.
            set
            {
                _jackpotLocked = value;
                pendingJackpotTicketPrint.Value = value;
                if (value)
                {
                    Cabinet.hardwareControl.contextEnter(ControlContext.JACKPOT_LOCKED, null);
                }
                else
                {
                    Cabinet.hardwareControl.contextExit(ControlContext.JACKPOT_LOCKED);
                }
            }
        }

        /// <summary>
        /// Kept only in memory, unlike pixTerminalID, so the token is lost when the model is
        /// recreated.
        /// </summary>
        private string _pixToken = string.Empty;
        /// <summary>
        /// Stores the token used to authenticate requests to PIX server
        /// </summary>

        public int pixKeepAliveInterval = 1000;
        public int pixInInterval = 1000;
        /// <summary>
        /// Timeout in milliseconds; autocashoutTimer turns the default 120000 into 120 seconds.
        /// </summary>
        public int pixInTimeout = 120000;

        public string pixToken
        {
            get => _pixToken;
            // A non-empty token turns pixKeepAliveStatusActive on. An empty one leaves that flag
            // as it was, so clearing the token does not stop keep-alive by itself.
            set
            {
                logger.DEBUG(LogCategory.AUDIT, "Setting new pix token");
                _pixToken = value;
                if (!string.IsNullOrEmpty(value))
                {
                    pixKeepAliveStatusActive = true;
                }
            }
        }

        public string pixCurrentTicketID = string.Empty;
        public string pixConfirmBetMessage = string.Empty;

        public string getPixHardwareID
        {
            // The first read stores the MAC address, or a new GUID when none is found, into
            // persisted pixHardwareID. Later reads return that stored value, so a generated GUID
            // stays the same across calls.
            get
            {
                if (string.IsNullOrEmpty(pixHardwareID.Value))
                {
                    //Use MAC address as hash key
                    string macAddress = IPManager.GetMacAddress();

                    if (string.IsNullOrEmpty(macAddress))
                    {
                        //if not found for some reason, generate a UUID
                        logger.ERROR(LogCategory.ERROR, "Could not find mac address, generating new GUID for pixHardware");
                        macAddress = Guid.NewGuid().ToString();
                    }

                    pixHardwareID.Value = macAddress;
                }

                return pixHardwareID.Value;
            }
        }

        /// <summary>
        /// True for a null or empty session_token.
        /// </summary>
        public bool isInvalidSessionToken
        {
            get => String.IsNullOrEmpty(session_token);
        }
        
        public string session_token;

        public bool localServer = false;

        /// <summary>
        /// Mutable wrappers around a single value, letting fields hold a stable reference while the
        /// ticket or bill state inside is swapped or cleared.
        /// </summary>
        public class TicketInfoHolder

        {
            public TicketInfo Value { get; set; }
        }

        public class TicketDropInfoHolder
        {
            public TicketDropInfo Value { get; set; }
        }

        public class BillStateHolder
        {
            public BillState Value { get; set; }
        }

        /// <summary>
        /// Seconds derived from pixInTimeout: 120000 gives 120f. A zero or negative timeout falls
        /// back to 120.
        /// </summary>
        public float autocashoutTimer {
            get 
            {
                if (pixInTimeout > 0)
                {
                    return pixInTimeout / 1000F;
                }
                return 120;
            }
        }

        public class LastSuccessfulDownload
        {
            /// <summary>
            /// Records the given games together with the clock time and application version at
            /// construction.
            /// </summary>
            public LastSuccessfulDownload(string[] games)
            {
                this.games = games;
                this.timestamp = GlobalClock.Now();
                this.version = Application.version;
            }

            public DateTime timestamp;
            public string version;
            public string[] games = new string[] { };


        }
    }

    public class CabinetIssues
    {
        public bool offline;
        public bool terminalDisabled;
        public string terminalDisabledReason;
        public string terminalDisabledCode;
        public bool locationClosed;


        /// <summary>
        /// Only offline, terminalDisabled and locationClosed count; the reason text and code do not
        /// affect the result.
        /// </summary>
        public bool hasIssues
        {
            get {
                return offline || terminalDisabled || locationClosed;
            }
        }

        /// <summary>
        /// MemberwiseClone is enough here because every field is a bool or a string, so the copy
        /// shares no mutable state.
        /// </summary>
        public CabinetIssues clone()
        {
            return (CabinetIssues) MemberwiseClone();
        }
    }

    public class CabinetDisableReason
    {
        public CabinetDisableReasonType type;
        public CabinetState originalState;
        public string message;
        public TiltStatus currentTiltStatus;
        public bool offline;
        /// <summary>
        /// offline is computed once from the type here; changing type later does not update it.
        /// </summary>
        public CabinetDisableReason(CabinetDisableReasonType type, CabinetState originalState, string message)
        {
            this.type = type;
            this.originalState = originalState;
            this.message = message;
            offline = type == CabinetDisableReasonType.OFFLINE_ERROR;
        }

        /// <summary>
        /// Shallow copy, then a separate copy of the tilt status through its own clone.
        /// currentTiltStatus must be non-null, or the call throws.
        /// </summary>
        public CabinetDisableReason clone()
        {
            CabinetDisableReason ret =(CabinetDisableReason) MemberwiseClone();
            ret.currentTiltStatus = currentTiltStatus.clone();
            return ret;
        }
    }


    public class CabinetStatus
    {
        public TiltStatus tilts;
        public DropPhase currentDropPhase;
        public CabinetDisableReason currentDisabledReason;
        public bool jackpotScreenOpened;
        public bool playStarted;
        public bool inGame;
        public bool session_active;
        public bool terminalEnabled;
        public bool isGameLoading;

        /// <summary>
        /// The tilt status is created up front so HasDoorIssues and HasPrinterIssues can be read
        /// before any tilt data arrives.
        /// </summary>
        public CabinetStatus()
        {
            tilts = new TiltStatus();            
        }

        /// <summary>
        /// Reads the global Cabinet.status rather than this instance, and is separate from the
        /// online field below, which nothing here derives.
        /// </summary>
        public bool Offline => Cabinet.status.currentDisabledReason != null && Cabinet.status.currentDisabledReason.type == CabinetDisableReasonType.OFFLINE_ERROR;

        public bool HasDoorIssues => tilts.hasOpenDoors;
        public bool HasPrinterIssues => tilts.hasPrinterErrors;
        public bool isCabinetDisabled => currentDisabledReason != null;
        public bool online = true;

        /// <summary>
        /// True only when the drop has a start timestamp, no end timestamp, and no game is loading.
        /// Missing site or drop status gives false. It reads the global model and status rather
        /// than this instance.
        /// </summary>
        public bool isInDropMode()
        {
            if (Cabinet.model.siteStatus != null && Cabinet.model.siteStatus.dropStatus != null)
            {
                if (Cabinet.model.siteStatus.dropStatus.start_drop_timestamp != null )
                {
                    if (Cabinet.model.siteStatus.dropStatus.end_timestamp == null)
                    {
                        return !Cabinet.status.isGameLoading;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starting and stopping go through the static TiltsHelper; this instance is not passed to
        /// it.
        /// </summary>
        public void startChecker()
        {
            TiltsHelper.startChecker();
        }

        public void stopChecker()
        {
            TiltsHelper.stopChecker();
        }

        public override string ToString() => JsonUtils.toJson(this);
    }

    public static class CabinetUtils
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetUtils));

        /// <summary>
        /// Writes build data first, then recomputes enrolled before testing it. An unenrolled
        /// cabinet with no serial gets empty strings written for serial, alias and security key.
        /// PIX IDs that are null or empty are likewise written back as empty strings.
        /// </summary>
        public static void updateRegistryApplicationData()
        {
            
            Cabinet.model.app_name.Value = Application.productName;
            Cabinet.model.version.Value = Application.version;
            Cabinet.model.deploy.Value = CabinetMain.Instance.gameBuildSettings.deploy;
            Cabinet.model.bundlesDownloadURLs.Value = String.Join(",", CabinetMain.Instance.gameBuildSettings.bundlesBaseURLs);

            UpdateEnrolledFlag();
            if (!Cabinet.model.enrolled.Value && string.IsNullOrEmpty(Cabinet.model.serial_number.Value))
            {
                Cabinet.model.serial_number.Value = "";
                Cabinet.model.alias.Value = "";
                Cabinet.model.security_key.Value = "";
            }

            if (string.IsNullOrEmpty(Cabinet.model.pixTerminalID.Value))
            {
                Cabinet.model.pixTerminalID.Value = "";
            }

            if (string.IsNullOrEmpty(Cabinet.model.pixHardwareID.Value))
            {
                Cabinet.model.pixHardwareID.Value = "";
            }
        }

        /// <summary>
        /// Both serial_number and security_key must be non-empty; either one empty makes the
        /// cabinet unenrolled.
        /// </summary>
        public static void UpdateEnrolledFlag()
        {
            Cabinet.model.enrolled.Value = !string.IsNullOrEmpty(Cabinet.model.serial_number.Value) && !string.IsNullOrEmpty(Cabinet.model.security_key.Value);
        }
        
        public static String[] listProfiles()
        {
            // Matches profiles/hal_*.json under the streaming assets folder and strips the
            // 4-character prefix and the 5-character extension, so hal_default.json yields
            // "default".
            return Directory.EnumerateFiles(Application.streamingAssetsPath, "profiles/hal_*.json").Select(f =>
            {
                var filename = System.IO.Path.GetFileName(f);
                return filename.Substring(4, filename.Length - 4 - 5);
            }).ToArray();
        }
    }

    public class ChecksumUtil
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(ChecksumUtil));

        /// <summary>
        /// Receives only the m_InternalIds array from the addressables catalog JSON; other catalog
        /// fields are ignored.
        /// </summary>
        public class CatalogLoad
        {
            public string[] m_InternalIds;
        }

        public static string applicationDirectory
        {
            get
            {
                // The parent of the data folder; readChecksumFile appends checksum.txt to it.
                return Application.dataPath + "/../";
            }
        }

        /// <summary>
        /// Appends the part after "|" of each "name|checksum" entry in the set's enumeration order,
        /// then the application checksum, and hashes the combined string. Each entry must contain
        /// "|", or indexing [1] throws.
        /// </summary>
        public static string combinedChecksum(HashSet<string> downloadedBundlesChecksum)
        {

            var stringBuilder = new StringBuilder();

            foreach (var bundle in downloadedBundlesChecksum)
            {
                stringBuilder.Append(bundle.Split('|')[1]);
            }

            stringBuilder.Append(allApplicationFilesChecksum());

            return HashUtils.computeStringChecksum(stringBuilder.ToString());
        }

        public static string allApplicationFilesChecksum()
        {
            // Takes the second "|" field of the last line of checksum.txt. A missing file, an
            // empty file or a line without "|" is caught and gives "", leaving the combined
            // checksum built from bundles alone.
            try
            {
                var applicationFilesChecksum = readChecksumFile();

                var splitRow = applicationFilesChecksum[applicationFilesChecksum.Length - 1].Split('|');

                return splitRow[1];
            }
            catch (Exception)
            {
                return "";
            }

          
        }

        public static string catalogFilename()
        {
            // Replaces the last '.' of the application version with 'b', so 1.2.3 becomes
            // catalog_1.2b3.json under persistentDataPath/com.unity.addressables. The version must
            // contain a '.', since index -1 would throw.
            string addressableDirectory = System.IO.Path.Combine(Application.persistentDataPath, "com.unity.addressables");
            var stringBuilder = new StringBuilder(Application.version);
            stringBuilder[Application.version.LastIndexOf(".")] = 'b';
            var addressablesVersion = stringBuilder.ToString();

            return System.IO.Path.Combine(addressableDirectory, $"catalog_{addressablesVersion}.json");
        }

        public static HashSet<string> downloadedBundlesChecksum()
        {
            var catalogFile = ChecksumUtil.catalogFilename();
            
            // A missing catalog gives an empty set, so combinedChecksum then depends only on the
            // application checksum.
            if (!System.IO.File.Exists(catalogFile))
            {
                logger.DEBUG(LogCategory.DOWNLOAD, "Could not get download checksum from catalog file " + catalogFile);
                return new HashSet<string>();
            }

            ChecksumUtil.CatalogLoad catalogLoad = JsonUtils.fromJson<ChecksumUtil.CatalogLoad>(System.IO.File.ReadAllText(catalogFile));
            HashSet<string> downloadedBundlesChecksum = new HashSet<string>();

            // route entries are the ones that the addressables system uses to load the assets, they look like:
            // file:{UnityEngine.AddressableAssets.Addressables.RuntimePath}/StandaloneWindows64/amazon5_004ec9711f79e38c3f8e8f427f589922.bundle
            // or http://test
            foreach (var routeEntry in catalogLoad.m_InternalIds)
            {
                // Only entries ending in .bundle are parsed.
                if (routeEntry.EndsWith(".bundle"))
                {
                    // Takes the text after the last backslash, or the whole entry if there is
                    // none, then splits at the last underscore. For C:\x\game_abc.bundle,
                    // checksumStart is 4, name is "game", and checksum length is 15-4-7-1 = 3,
                    // giving "abc". The entry stored is "game|abc", and duplicates collapse in the
                    // set. A name with no underscore makes Substring throw.
                    var routeFileName = routeEntry.Substring(routeEntry.LastIndexOf(@"\") + 1);
                    var checksumStart = routeFileName.LastIndexOf("_");
                    string name = routeFileName.Substring(0, checksumStart);
                    string checksum = routeFileName.Substring(checksumStart + 1, routeFileName.Length - checksumStart - ".bundle".Length - 1);
                    downloadedBundlesChecksum.Add(name + "|" + checksum);
                }
            }

            return downloadedBundlesChecksum;
        }

        /// <summary>
        /// Unlike allApplicationFilesChecksum, this has no catch, so a missing checksum.txt throws
        /// to the caller. An empty file yields an empty array.
        /// </summary>
        public static string[] applicationFilesChecksums()
        {
            string[] applicationFilesChecksum = readChecksumFile();

            // last is the file checksum (which is the modified date and name)
            return applicationFilesChecksum.Take(applicationFilesChecksum.Length - 1).ToArray();
        }

        private static string[] readChecksumFile()
        {
            return (System.IO.File.ReadAllLines($"{applicationDirectory}checksum.txt"));
        }
    }

    /// <summary>
    /// Shared reason strings; INVALID_VERSION is full sentence text rather than a code like the
    /// other two.
    /// </summary>
    public static class CabinetErrorReason
    {
        public static readonly string OFFLINE = "OFFLINE"; 
        public static readonly string TIMEOUT = "TIMEOUT";
        public static readonly string INVALID_VERSION = "Invalid version.";
    }
}
