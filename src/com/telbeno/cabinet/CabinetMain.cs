/*
 * Boots and drives the cabinet as a Unity component. Awake sets up logging, applies command-line
 * and default settings, builds the cabinet state machine with its behaviours, attaches the network
 * components, registers event callbacks and keyboard shortcuts, and prepares an alarm sound. Each
 * frame, Update polls touch, I/O events, network requests, the long poll, the game FSM, game
 * events and clicks in a fixed order. LateUpdate then advances the cabinet FSM. Most shared
 * objects live on fields of Cabinet, which Awake fills in and the per-frame methods read, so Awake
 * must finish before the first Update; OnApplicationQuit stops background workers and closes the
 * logs.
 */
using System;
using System.Reflection;
using System.Text;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.log;
using com.telbeno.cabinet.network;
using com.telbeno.cabinet.thread;
using com.telbeno.common.hal;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.network;
using com.telbeno.common.utils;
using com.telbeno.hardware;
using com.telbeno.utils;
using UnityEngine;
using UnityEngine.Profiling;
using System.IO;
using com.telbeno.cabinet.io;
using Packages.telbeno_cabinet.Runtime.FSM.StateBehaviours;
using HardwareUtils = com.telbeno.hardware.HardwareUtils;

namespace com.telbeno.cabinet
{
    /// <summary>
    /// Expected to be placed once in the scene; its transform becomes the parent of the FSM,
    /// network and input objects created in Awake.
    /// </summary>
    public class CabinetMain : MonoBehaviour
    {
        /// <summary>
        /// Static so the static helpers (logHeader, the Unity log hook) and instance methods share
        /// one logger.
        /// </summary>
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetMain));
        private static readonly CustomSampler samplerPollState = CustomSampler.Create("LOG MESSAGE RECEIVE THREADED");
#pragma warning disable 0169, 0414, 0219, 0067, 0649
        
        public AudioClip clip;
        public AudioSource source;

        /// <summary>
        /// True while the primary button is not held. logTouch reads it before checkClick flips it
        /// in the same Update, so a touch is logged only once per press, on its first frame.
        /// </summary>
        private bool mouseUp = true;
        private static CabinetMain _instance;
        
        public GameBuildSettings gameBuildSettings;

        /// <summary>
        /// Assigned only here, by scene lookup on first access; if no CabinetMain exists the result
        /// is null and the search repeats on the next access.
        /// </summary>
        public static CabinetMain Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CabinetMain>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Appends the project's Plugins\x86_64 folder to this process's PATH. Nothing changes if
        /// PATH is unset or already contains the folder as a substring, so repeated calls do not
        /// grow PATH.
        /// </summary>
        public void registerDllPathsInPath()
        {
            string existing = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            string path = Application.dataPath + "\\Plugins\\x86_64";

            logger.INFO(LogCategory.DEBUG, "current path: ", existing);

            if (existing != null && !existing.Contains(path))
            {
                // Path.PathSeparator is ';' on Windows, so "C:\Windows" becomes
                // "C:\Windows;<dataPath>\Plugins\x86_64".
                Environment.SetEnvironmentVariable("PATH", existing + Path.PathSeparator + path, EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Creates a temp folder under persistentDataPath if absent and points the process-level
        /// TMPDIR variable at it.
        /// </summary>
        private static void createTMPDir()
        {
            string tmpDir = Application.persistentDataPath + "/temp";

            var di = new DirectoryInfo(tmpDir);
            if (!di.Exists)
            {
                di.Create();
            }

            Environment.SetEnvironmentVariable("TMPDIR", tmpDir);
        }

        /// <summary>
        /// Configures HydraLogger to write under persistentDataPath/logs with the "gameterminal"
        /// name and sets its initial state labels.
        /// </summary>
        public static void startUnityLog()
        {
            var logDir = Application.persistentDataPath + "/logs";
            Debug.Log($"Log Directory:{logDir}");
            HydraLogger.configure(logDir, "gameterminal");
            HydraLogger.currentState = ("DIAGNOSTICS");
            HydraLogger.playerCurrentState = ("STARTUP");
        }

        /// <summary>
        /// Registered through the threaded variant, so it may run on any thread. Only Error and
        /// Exception entries are forwarded, to both the main and the player log; warnings and plain
        /// logs are dropped.
        /// </summary>
        static void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                CabinetMain.logger.ERROR(LogCategory.UNITY, condition + "\n" + stackTrace);
                CabinetMain.logger.PLAYER_ERROR(LogCategory.UNITY, condition + "\n" + stackTrace);
            }
        }

        /// <summary>
        /// Keeps the previous run's Unity player log by copying it into the logs folder under a
        /// timestamped name.
        /// </summary>
        public static void copyPlayerPrevLogToLogDirectory()
        {
            var logDir = Application.persistentDataPath + "/logs";
            var src = Application.persistentDataPath + "/Player-prev.log";
            var now = DateTime.Now;
            // The pattern gives bracketed date and time with dots between hours, minutes and
            // seconds, so the file name contains no colons; two copies within the same second
            // share a name and the later one overwrites the earlier.
            string timestamp = now.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
            var dest = logDir + "/unity-player-prev-" + timestamp + ".log";
            try
            {
                // Any failure, such as a missing source file, is swallowed and startup continues.
                File.Copy(src, dest, overwrite:true);
            }
            catch (System.Exception e)
            {
                //this doesnt matter if it fails
            }
        }

        /// <summary>
        /// Order matters: logging is configured first so the later steps can log, and the FSM and
        /// network objects are created before the callbacks and shortcuts that use them.
        /// </summary>
        void Awake()
        {
            // SE NAO FOR INSTACIAR O INPUT HELPER ELE NAO FUNCIONA
			var inputHelper = InputHelper.Instance;

            
            //####################
            //START/SETUP LOGGING
            //####################
            startUnityLog();
            
            // registra callback de captura de mensagem de log
            Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
            // Runs after startUnityLog, which sets the logs folder this copy writes into.
            copyPlayerPrevLogToLogDirectory();
            logHeader();

            //CHECK CLEAR FLAG
            if (AppUtils.checkCommandLineArgumentPresence("--clear"))
            {
                // With --clear on the command line, game recall and all logs are wiped before the
                // rest of startup.
                CabinetHelpers.clearGameRecall();
                CabinetHelpers.clearAllLogs();
            }
            
            createTMPDir();
            registerDllPathsInPath();

            // Inicilizando a thread que apaga os logs antigos
            FileEraserThread.instance.Start();

            // ######################################
            // DEFAULT PROFILE
            // ######################################
            if(string.IsNullOrEmpty(Cabinet.model.profile.Value))
            {
                // A default profile is chosen only when none is stored; a stored profile is never
                // overridden here.
                if(HardwareUtils.isAdvantechBoard)
                {
                    logger.INFO(LogCategory.DEBUG, "ADVANTECH BOARD DETECTED: default profile production-elite");
                    Cabinet.model.profile.Value = "production-elite";
                }
                else
                {
                    logger.INFO(LogCategory.DEBUG, "GENERIC BOARD DETECTED: default profile devel");
                    Cabinet.model.profile.Value = "devel";
                }
            }

            // ######################################
            // DEFAULTS
            // ######################################
            if (!Cabinet.model.mouseVisible.exists())
            {
                // MANTEM O MOUSE ESCONDIDO POR ENQUANTO
                Cabinet.model.mouseVisible.Value = false;
            }

            // ######################################
            // CABINET FINITE STATE MACHINE
            // ######################################
            Cabinet.FSM = CabinetFSM.AddToScene(transform);
            // Each behaviour type is registered with the FSM created just above; a state added
            // later needs its own line here.
            Cabinet.FSM.registerBehaviour(typeof(CabinetDiagnosticBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetEnrollmentBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetActivationBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetPrepareToEnableBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetPendingTicketConfirmationBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetEnabledBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetCashoutBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetCashoutOfflineBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetDisabledBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetDropBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetOperatorBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetSecureStorageCorruptedBehaviour));
            Cabinet.FSM.registerBehaviour(typeof(CabinetJackpotLockBehavior));
            Cabinet.FSM.registerBehaviour(typeof(CabinetPixOperationBehaviour));
            

            // ######################################
            // INPUT HELPER
            // ######################################
			inputHelper.transform.parent = this.transform;

            // ######################################
            // INITIALIZE NETWORK SYSTEM
            // ######################################
            NetworkManager networkManager = NetworkManager.AddToScene(this.transform);
            // The long poll is a separate scene component, while CabinetNetwork and
            // CabinetNetworkCallbacks both wrap the same NetworkManager instance.
            Cabinet.networkPoll = CabinetLongPoll.AddToScene(this.transform);
            Cabinet.network = new CabinetNetwork(networkManager);
            Cabinet.networkCallbacks = new CabinetNetworkCallbacks(networkManager);


            // Both handlers run when the matching queue is drained in Update, not at the moment of
            // dispatch.
            Cabinet.gameEvents.registerCallback(OnGameEvent);
            Cabinet.ioEvents.registerCallback(OnIOEvent);

            // ######################################
            // KEYBOARD SHORTCUT: SEND DEBUG LOGS TO DEBUG CHANNEL - CTRL+SHIFT+L
            // ######################################
			InputHelper.Instance.register(KeyCode.L, (k, m, t) => {
				// Modifiers must equal exactly Shift|Control; any additional modifier flag that is
				// set makes the shortcut not match.
				if (t == EventType.KeyDown && m == (EventModifiers.Shift|EventModifiers.Control)) {
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_ALERT, "UPLOAD DE LOGS INICIADO");
                    // Only the error and finished reports raise an alert; progress reports in
                    // between are ignored.
                    CabinetHelpers.sendDebugLogs(progress =>
                    {
                        if (progress.Error != null)
                        {
                            Cabinet.gameEvents.dispatch(GameEventType.GAME_ALERT, "UPLOAD DE LOGS FALHOU::" + progress.Error);
                        }
                        else if (progress.Finished == true)
                        {
                            Cabinet.gameEvents.dispatch(GameEventType.GAME_ALERT, "UPLOAD DE LOGS FINALIZADO");
                        }
                    });
				}
			});

            // ######################################
            // KEYBOARD SHORTCUT: HACK - CTRL+SHIFT+H
            // ######################################
            InputHelper.Instance.register(KeyCode.H, (k, m, t) => {
				if (t == EventType.KeyDown && m == (EventModifiers.Shift|EventModifiers.Control)) {
                    Cabinet.gameEvents.dispatch(GameEventType.GAME_SHOW_HACK, null);
                }
            });

            // ######################################
            // KEYBOARD SHORTCUT: INTERRUPT CHECKSUM CALCULATION - SPACE
            // ######################################
            InputHelper.Instance.register(KeyCode.Space, (k, m, t) =>
            {
                // Fires on any key-down of Space whatever the modifiers; it only sets a flag,
                // which the checksum code reads.
                if (t == EventType.KeyDown)
                {
                    HashUtils.interruptChecksumFlag = true;
                }
            });

            // Cria componente de audio caso nao exista
            // Atribui clip ao componente
            if (source == null)
            {
                // An AudioSource assigned in the inspector is kept; a clip already on it is left
                // alone, otherwise the inspector clip is used, falling back to the "alarm_loop"
                // resource.
                source = gameObject.AddComponent<AudioSource>();
            }
            if (source.clip == null)
            {
                if (clip == null)
                {
                    clip = Resources.Load<AudioClip>("alarm_loop");
                }
                source.clip = clip;
            }
        }
        
        public static void logHeader()
        {
#pragma warning disable
            StringBuilder buffer = new StringBuilder();
            
            // The build date is taken as the last-write time of the running assembly file, so
            // copying the file can change it.
            DateTime buildDate = (new FileInfo(Assembly.GetExecutingAssembly().Location)).LastWriteTime;

            buffer.AppendLine("# Identifier    : " + Application.identifier);
            buffer.AppendLine("# Version       : " + Application.version);
            buffer.AppendLine($"# Date          : {DateTime.Now}");
            buffer.AppendLine("# Timezone      : " + TimeZoneInfo.Local.DisplayName);
            buffer.AppendLine("# Unity Version : " + Application.unityVersion);
            buffer.AppendLine($"# Build Date    : {buildDate}");
            buffer.AppendLine($"# Platform      : {Application.platform}");
            buffer.AppendLine("# SystemInfo    :");
            buffer.AppendLine($"#     deviceType            : {SystemInfo.deviceType}");
            buffer.AppendLine("#     deviceModel           : " + SystemInfo.deviceModel);
            buffer.AppendLine("#     operatingSystem       : " + SystemInfo.operatingSystem);
            buffer.AppendLine($"#     operatingSystemFamily : {SystemInfo.operatingSystemFamily}");
            buffer.AppendLine($"#     graphicsDeviceType    : {SystemInfo.graphicsDeviceType}");
            buffer.AppendLine("#     graphicsDeviceVendor  : " + SystemInfo.graphicsDeviceVendor);
            buffer.AppendLine($"#     batteryLevel          : {SystemInfo.batteryLevel}");
            buffer.AppendLine($"#     batteryStatus         : {SystemInfo.batteryStatus}");
            buffer.AppendLine("#     processorType         : " + SystemInfo.processorType);
            buffer.AppendLine($"#     processorCount        : {SystemInfo.processorCount}");
            buffer.AppendLine($"#     systemMemorySize      : {SystemInfo.systemMemorySize}");
            buffer.AppendLine($"#     graphicsMemorySize    : {SystemInfo.graphicsMemorySize}");
            // The whole header is written as one DEBUG entry; the player log only gets a short
            // marker line.
            logger.DEBUG(LogCategory.DEBUG, buffer.ToString());
            logger.PLAYER_DEBUG(LogCategory.DEBUG, "PLAYERLOG INITIALIZED");
#pragma warning restore
        }
        
        private void OnGameEvent(GameEvent evt)
        {
            switch(evt.EventType)
            {
                // Starting the HAL sends the cabinet FSM to DIAGNOSTIC and the game FSM to INIT;
                // event types not listed here are ignored.
                case GameEventType.CABINET_START_HAL:
                    Cabinet.FSM.Go(CabinetState.DIAGNOSTIC);
                    Cabinet.gameFSM.transition(GameState.INIT);
                    break;
                case GameEventType.CABINET_START_ACTIVATION:
                    Cabinet.FSM.Go(CabinetState.ACTIVATION);
                    break;
            }
        }

        /// <summary>
        /// Every I/O event is passed to the hardware event log before it is acted on.
        /// </summary>
        private void OnIOEvent(IOEvent ioEvent)
        {
            LogHelper.processHardwareEventLogs(ioEvent);
            switch (ioEvent.EventType)
            {
                case IOEventType.IO_ACTIVATE_SECONDARY_DISPLAY:
                    if (Display.displays.Length > 1)
                    {
                        // Data is cast to int as an index into Display.displays; nothing is
                        // attempted on a single-display machine.
                        Display.displays[(int) ioEvent.Data].Activate();
                    }
                    break;
                case IOEventType.IO_ACTIVATE_TOUCHBAR:
                    CabinetTouchBarController.Instance.gameObject.SetActive(true);
                    break;
                case IOEventType.IO_DEACTIVATE_TOUCHBAR:
                    CabinetTouchBarController.Instance.gameObject.SetActive(false);
                    break;
            }

            if (ioEvent.EventType == IOEventType.IO_HID_CABINET_DOOR_OPEN)
            {
                // The alarm plays at the volume stored in the model when the door opens; the
                // door-closed event does not stop it here.
                source.volume = Cabinet.model.alarmVolume.Value;
                source.Play();
            }
            // Door open, door closed and tilt-erased events each cause the current tilt status to
            // be sent.
            if( ioEvent.EventType == IOEventType.IO_HID_CABINET_DOOR_OPEN || 
                ioEvent.EventType == IOEventType.IO_HID_CABINET_DOOR_CLOSED ||
                ioEvent.EventType == IOEventType.IO_ROM_ERROR_TILT_ERASED )
            {
                GameTiltStatusSender.instance.sendTiltStatus();
            }
        }

        /// <summary>
        /// Queues are drained in this fixed order each frame, so I/O events are handled before
        /// network work and game events within the same frame.
        /// </summary>
        public void Update()
        {
            logTouch();
            Cabinet.ioEvents.ProcessEvents();
            Cabinet.network.processRequests();
            Cabinet.networkPoll.processPoll();
            Cabinet.gameFSM.ProcessEvents();
            Cabinet.gameEvents.ProcessEvents();
            checkClick();
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the cabinet FSM sees events dispatched during
        /// this frame's Update before it transitions.
        /// </summary>
        public void LateUpdate()
        {
            Cabinet.FSM.processEvents();
            Cabinet.FSM.transition();
        }

        /// <summary>
        /// Background workers are stopped first, then the HAL and the simulator bridge are
        /// disposed, and only then are the loggers closed, so earlier steps can still log.
        /// </summary>
        public void OnApplicationQuit()
        {
            FileEraserThread.instance.Stop();
            ScreenSaveToFileThread.Instance.Stop();
            EventLogSender.instance.stop();
            GameTiltStatusSender.instance.stop();
            MetersSender.instance.stop();
            BillAcceptorFlow.instance.stop();
            PrinterAutoReset.instance.stop();
            SystemInfoLogger.instance.stop();
            Cabinet.HAL.dispose(false);
            HardwareSimulatorBridge.dispose();
            HydraLogger.Dispose();
            LogHelper.saveHistoricalLog("GAMETERMINAL FINISHED");
            LogHelper.closeHistoricalLog();
        }

        /// <summary>
        /// Detaches the static Unity log hook so it no longer forwards into this component's
        /// logging after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // remove evento para nao vazar
            Application.logMessageReceivedThreaded -= Application_logMessageReceivedThreaded;
        }

        /// <summary>
        /// A click is reported on release, not press. If the button is released at (100, 200, 0),
        /// the game FSM receives GAME_PROCESS_CLICK with the text "(100,200,0)", and mouseUp resets
        /// so the next press is seen.
        /// </summary>
        private void checkClick()
        {
            if (Input.GetMouseButton(0) && mouseUp)
            {
                //Detecta se mouse/Click esta em estado DOWN
                mouseUp = false;
            }
            else if (!Input.GetMouseButton(0) && !mouseUp)
            {
                //Detecta se mouse/Click esta em estado UP
                Vector3 pos = Input.mousePosition;
                Cabinet.gameFSM.DispatchEventInStates(GameEventType.GAME_PROCESS_CLICK, "(" + pos.x + "," + pos.y + "," + pos.z + ")");
                mouseUp = true;
            }
        }

        /// <summary>
        /// Must run before checkClick in the same frame; once checkClick clears mouseUp, this
        /// condition stays false until release.
        /// </summary>
        private void logTouch()
        {
            if (Input.GetMouseButton(0) && mouseUp)
            {
                //Detecta se mouse/Click esta em estado DOWN
                Vector3 pos = Input.mousePosition;
                logger.INFO(LogCategory.DEBUG, "User touched in (", pos.x, ",", pos.y, ")");
                logger.PLAYER_INFO(LogCategory.DEBUG, "User touched (", pos.x, ",", pos.y, ")");
            }
        }

        /// <summary>
        /// Changes the bill acceptor only when the requested state differs from its current one, so
        /// a repeated call neither toggles the device again nor writes a duplicate historical log
        /// line.
        /// </summary>
        public static void setBillAcceptorEnabled(bool value)
        {
            if(Cabinet.HAL.billacceptor.isEnabled != value)
            {
                Cabinet.HAL.billacceptor.enable(value);

                // Registra o log caso tenha mudado
                LogHelper.saveHistoricalLog(value ? "BILLACCEPTOR ENABLED" : "BILLACCEPTOR DISABLED");
            }
        }
    }
}
