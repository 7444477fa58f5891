/*
 * Prepares the game's Addressables content before the lobby runs. On entering the state it unloads
 * every scene except "GameTerminal", unless in operator mode, and then builds the list of catalog
 * URLs for the BundlesDownloader. Once initialization succeeds it asks the server for lobby
 * information, matching replies to the request by call id. It then downloads the labels of the
 * allowed games, copies any streamed video bundles to disk, and moves to the lobby or back to the
 * operator menu. The steps are chained through callbacks and delayed coroutines started on
 * GameTerminal.Instance. Failures at each step schedule a retry, and onStateExit stops every retry
 * still pending.
 */
using ByteSizeLib;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.bundles;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace com.telbeno.cabinet.gamefsm
{
    /// <summary>
    /// Game FSM behavior for GameState.PREPARE_BUNDLES. Its instance fields hold the retry
    /// coroutines, the attempt counter and the pending lobby-information call. CurrentDownloadMode
    /// is static and decides whether a lobby reply drives the download or the build's own game list
    /// does.
    /// </summary>
    public class GamePrepareBundlesBehavior : BaseGameBehavior
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(GamePrepareBundlesBehavior));
        /// <summary>
        /// The "proto" group captures a leading word, and the conditional then requires "://" only
        /// if that group matched. InitializeAdressables reads the group as the URL scheme.
        /// </summary>
        private static Regex urlMatcher = new Regex("^(?<proto>\\w+)?(?(proto)://)",
            RegexOptions.ECMAScript | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Id returned by Cabinet.network.lobbyInformation(). CALL_SUCCESS and CALL_FAIL events
        /// with any other id are ignored.
        /// </summary>
        private Guid _lobbyInfoCallId;

        /// <summary>
        /// Handles to the scheduled retries, one per kind. Each is stopped before it is replaced,
        /// so at most one retry of each kind is pending, and onStateExit stops all three.
        /// </summary>
        private Coroutine _initializeAdressablesCoroutine;
        private Coroutine _lobbyInformationCoroutine;
        private Coroutine _downloadBundlesCoroutine;

        /// <summary>
        /// Looked up among GameTerminal's children in InitializeAdressables, which runs before any
        /// DownloadBundles call in this file.
        /// </summary>
        private BundlesDownloader _bundleDownloader;

        private const int MAX_FAILED_ATTEMPTS_OPERATOR_MODE = 3;

        private const int MAX_FAILED_ATTEMPTS = 3;

        /// <summary>
        /// Counts consecutive lobby-information failures. It is reset on state enter and on a
        /// matching CALL_SUCCESS.
        /// </summary>
        private int failedAttemptsCounter;

        /// <summary>
        /// A failed download also re-requests lobby information, but only when GameTerminal's last
        /// lobby-info update is older than this many seconds.
        /// </summary>
        private int _lobbyInfoCallDelaySeconds = 60;

        /// <summary>
        /// Set from outside before the state is entered. OPERATOR downloads the build's allowed
        /// games without asking the server, and goToNextState resets it to LOBBY. The code here
        /// treats LOBBY_WITH_CACHED_BUNDLES like LOBBY.
        /// </summary>
        public enum DownloadMode
        {
            LOBBY,
            OPERATOR,
            LOBBY_WITH_CACHED_BUNDLES
        }

        private enum DownloadStep
        {
            INITIALIZING,
            INITIALIZED,
            INITIALIZATION_FAILED,
            WAITING_LOBBY_INFORMATION,
            LOBBY_INFORMATION_FAILED,
            DOWNLOADING,
            DOWNLOAD_FAILED,
            FINISHED
        }

        /// <summary>
        /// Records which phase the preparation is in. Each step and each failure handler overwrites
        /// it.
        /// </summary>
        private DownloadStep _currentDownloadStep = DownloadStep.INITIALIZING;

        public static DownloadMode CurrentDownloadMode = DownloadMode.LOBBY;

        /// <summary>
        /// True while a lobby-information call is outstanding. It stops RequestLobbyInformation
        /// from issuing a second call, and it is cleared on the matching success or fail event and
        /// on enter and exit.
        /// </summary>
        private bool _callingLobbyInfo;

        public override GameState getState()
        {
            return GameState.PREPARE_BUNDLES;
        }

        /// <summary>
        /// Registers the cup-holder hardware context and the game event callback first, so that
        /// events arriving during the scene unload are already handled. The steps then run in
        /// order: unload scenes, initialize Addressables, request lobby info, download bundles, go
        /// to the next state.
        /// </summary>
        public override void onStateEnter()
        {
            base.onStateEnter();
            _callingLobbyInfo = false;
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.CUP_HOLDER, OnHardwareButtonCallback);
            logger.DEBUG(LogCategory.LOADING, "Current bundle download mode: " + CurrentDownloadMode);
            // WaitForSeconds runs on scaled time, so the delayed retries below would never fire if
            // the time scale were left at 0.
            Time.timeScale = 1;

            Cabinet.gameEvents.registerCallback(OnGameEvent);
            screenController.downloadScreen.Disable();
            screenController.downloadScreen.SetTitle($"{CurrentDownloadMode} Download");

            GameTerminal.Instance.PrepareLobby();

            // A pending enrollment takes over. The flag is cleared so it runs once, the scenes are
            // unloaded, and the cabinet FSM goes to ENROLLMENT without any download.
            if (Cabinet.model.executeEnrollment)
            {
                Cabinet.model.executeEnrollment = false;
                UnloadAllScenes(() => {
                    Cabinet.FSM.Go(CabinetState.ENROLLMENT);
                    GameTerminal.Instance.auxiliarCamera.SetActive(true);
                });
                return;
            }

            failedAttemptsCounter = 0;
            // Operator mode keeps the loaded scenes and the lobby screen as they are and goes
            // straight to initialization.
            if (CurrentDownloadMode == DownloadMode.OPERATOR)
            {
                failedAttemptsCounter = 0;
                InitializeAdressables();
                return;
            }

            screenController.lobbyScreen.Activate();

            UnloadAllScenes(InitializeAdressables);
        }

        /// <summary>
        /// Marks preparation finished and picks the next state. Operator mode returns to
        /// OPERATOR_MENU and switches the mode back to LOBBY. If the operator menu is currently
        /// open, nothing is done here. Otherwise, only while the FSM is still in PREPARE_BUNDLES,
        /// it moves to LOBBY.
        /// </summary>
        private void goToNextState()
        {
            _currentDownloadStep = DownloadStep.FINISHED;
            logger.DEBUG(LogCategory.LOADING, "Going to next state");

            if (CurrentDownloadMode == DownloadMode.OPERATOR)
            {
                logger.DEBUG(LogCategory.LOADING, "Download mode is operator, returning to OPERATOR state");
                CurrentDownloadMode = DownloadMode.LOBBY;
                Cabinet.gameFSM.transition(GameState.OPERATOR_MENU);
                return;
            }

            if (Cabinet.gameFSM.getCurrentState().getState() == GameState.OPERATOR_MENU)
            {
                logger.DEBUG(LogCategory.LOADING, "Game is current on Operator menu. Will wait until it closes.");
                return;
            }

            if (Cabinet.gameFSM.isInState(GameState.PREPARE_BUNDLES))
            {
                logger.DEBUG(LogCategory.LOADING, "Going to lobby");
                Cabinet.gameFSM.transition(GameState.LOBBY);
                return;
            }
        }

        /// <summary>
        /// Receives game events while this state is active. A message retrieval triggers a
        /// lobby-info request, and replies to that request decide whether to download, continue or
        /// retry.
        /// </summary>
        private void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.EventType)
            {
                case GameEventType.MESSAGE_RETRIEVED:
                    Cabinet.gameEvents.dispatch(GameEventType.REQUEST_LOBBY_INFORMATION);
                    break;
                case GameEventType.CALL_SUCCESS:
                    // Only the reply to this state's own lobbyInformation call is handled. Replies
                    // to other calls share the same event type.
                    if (gameEvent.Id != _lobbyInfoCallId) break;

                    _callingLobbyInfo = false;
                    failedAttemptsCounter = 0;
                    // In operator mode the reply clears the flags and nothing more, because the
                    // download was already started from CheckOperatorDownloadTriggered.
                    if (CurrentDownloadMode != DownloadMode.LOBBY && CurrentDownloadMode != DownloadMode.LOBBY_WITH_CACHED_BUNDLES) break;

                    var lobbyInformation = (LobbyInformationAnswer)gameEvent.Data;

                    GameTerminal.Instance.lobbyInfo = lobbyInformation;

                    // A site with no games in lobby_ordering skips the download and proceeds. The
                    // reply is still stored on GameTerminal for the lobby.
                    if (lobbyInformation.lobby_ordering == null || lobbyInformation.lobby_ordering.Length == 0)
                    {
                        logger.PLAYER_WARNING(LogCategory.LOADING, "No Games found in this site. will just continue.");
                        goToNextState();
                        break;
                    }

                    // No labels are passed, so DownloadBundles requests every allowed label from
                    // GetAllAllowedBundleLabels.
                    DownloadBundles();
                    break;
                case GameEventType.REFRESH_LOBBY_INFORMATION:
                    RequestLobbyInformation();
                    break;
                case GameEventType.CALL_FAIL:
                    if (gameEvent.Id != _lobbyInfoCallId) break;

                    _callingLobbyInfo = false;
                    if (CurrentDownloadMode != DownloadMode.LOBBY && CurrentDownloadMode != DownloadMode.LOBBY_WITH_CACHED_BUNDLES) break;

                    // A missing session token only changes the message shown. Both cases go
                    // through the same counted retry.
                    if (String.IsNullOrEmpty(Cabinet.model.session_token))
                    {
                        logger.PLAYER_ERROR(LogCategory.LOADING, "FAILED TO GET LOBBY INFORMATION, no session!");
                        OnGetLobbyInformationFailed("Falha ao obter informações do menu. Sessão não encontrada.");
                        break;
                    }

                    logger.PLAYER_ERROR(LogCategory.LOADING, "FAILED TO GET LOBBY INFORMATION");
                    OnGetLobbyInformationFailed("Falha ao obter informações do menu. Tentando novamente em 3s.");

                    break;
                // Both session failure events are deliberately matched and left without action in
                // this state.
                case GameEventType.SESSION_FAILURE:
                case GameEventType.OPERATOR_SESSION_FAILURE:
                    break;
            }
        }

        /// <summary>
        /// Counts the failure and then either gives up or schedules another request. With both
        /// limits at 3, failures 1 to 3 each show the message and retry RequestLobbyInformation
        /// after 3 seconds. The 4th failure calls goToNextState without bundles, and in operator
        /// mode it also alerts the operator.
        /// </summary>
        private void OnGetLobbyInformationFailed(string errorMessage)
        {
            failedAttemptsCounter++;
            if (CurrentDownloadMode == DownloadMode.OPERATOR && failedAttemptsCounter > MAX_FAILED_ATTEMPTS_OPERATOR_MODE)
            {
                logger.PLAYER_ERROR(LogCategory.LOADING, "EXCEEDED MAX ATTEMPTS ON OPERATOR MODE, WILL CONTINUE");
                Cabinet.gameEvents.dispatch(GameEventType.ALERT_OPERATOR, "Bundles Download Failed");
                goToNextState();
                return;
            }

            if (failedAttemptsCounter > MAX_FAILED_ATTEMPTS)
            {
                logger.PLAYER_ERROR(LogCategory.LOADING, "EXCEEDED MAX ATTEMPTS ON LOBBY MODE, WILL CONTINUE");
                goToNextState();
                return;
            }

            ActivateDownloadScreen();
            screenController.downloadScreen.SetMessage(errorMessage);
            _currentDownloadStep = DownloadStep.LOBBY_INFORMATION_FAILED;
            // The pending request is stopped before a new one is scheduled, so repeated failures
            // never stack several timers.
            StopCoroutine(_lobbyInformationCoroutine);
            _lobbyInformationCoroutine = CallAfterSeconds(RequestLobbyInformation, 3);
        }

        /// <summary>
        /// Runs the callback once, after delaySeconds of scaled time. The coroutine runs on
        /// GameTerminal.Instance, so the StopCoroutine wrapper below must stop it on that same
        /// object.
        /// </summary>
        private Coroutine CallAfterSeconds(Action callback, int delaySeconds = 3)
        {
            return GameTerminal.Instance.StartCoroutine(delayedCoroutine());

            IEnumerator delayedCoroutine() {
                yield return new WaitForSeconds(delaySeconds);
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Ignores handles that were never assigned, because each coroutine field stays null until
        /// its first retry is scheduled.
        /// </summary>
        private void StopCoroutine(Coroutine coroutine)
        {
            if(coroutine == null)
            {
                return;
            }

            GameTerminal.Instance.StopCoroutine(coroutine);
        }

        /// <summary>
        /// Unloads every loaded scene except "GameTerminal", one at a time, waiting for each async
        /// unload, and then invokes onUnloadEnded.
        /// </summary>
        private void UnloadAllScenes(Action onUnloadEnded)
        {
            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Starting scene unload routine.");

            GameTerminal.Instance.StartCoroutine(unloadRoutine());

            IEnumerator unloadRoutine()
            {
                // Walks from the last index down, because each unload lowers sceneCount and shifts
                // the indices of the scenes after it.
                for (var i = SceneManager.sceneCount - 1; i >= 0; i--)
                {
                    Scene sceneAt = SceneManager.GetSceneAt(i);
                    if (sceneAt.name != "GameTerminal")
                    {
                        logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Unloading scene '", sceneAt.name, "'");
                        yield return SceneManager.UnloadSceneAsync(sceneAt);
                    }
                }

                onUnloadEnded?.Invoke();
            }
        }

        /// <summary>
        /// Builds the catalog URL list and starts Addressables initialization, with
        /// OnInitializeAdressables as the completion callback. Server-sent URLs come first, unless
        /// the "--localbundles" argument is present, followed by the configured download URLs. Both
        /// sources are comma-separated, and empty entries are dropped.
        /// </summary>
        private void InitializeAdressables()
        {
            _currentDownloadStep = DownloadStep.INITIALIZING;

            List<string> catalogURLs = new List<string>();

            if (!String.IsNullOrEmpty(Cabinet.model.bundlesURLSentByServer.Value))
            {
                String[] urls = Cabinet.model.bundlesURLSentByServer.Value.Split(new[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (!AppUtils.checkCommandLineArgumentPresence("--localbundles") && urls.Length > 0)
                {
                    catalogURLs.AddRange(urls);
                }
            }
            if (!String.IsNullOrEmpty(Cabinet.model.bundlesDownloadURLs.Value))
            {
                String[] urls = Cabinet.model.bundlesDownloadURLs.Value.Split(new[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (urls.Length > 0)
                {
                    catalogURLs.AddRange(urls);
                }
            }

            // Make sure all of the URL's are valid
            catalogURLs = catalogURLs.ConvertAll(x => x.Trim()).Distinct().ToList();

            // Rejected URLs are collected and removed after the loop, because removing from a List
            // while a foreach walks it throws InvalidOperationException.
            List<string> _2remove = new List<string>();
            foreach (var catalogURL in catalogURLs)
            {
                try
                {
                    var strErr = String.Empty;
                    var m = urlMatcher.Match(catalogURL);
                    if (m.Success)
                    {
                        // Check scheme
                        var scheme = m.Groups["proto"]?.Value?.ToLower();
                        if (scheme.Equals("http") || scheme.Equals("https"))
                        {
                            if (Uri.IsWellFormedUriString(catalogURL, UriKind.Absolute))
                            {
                                logger.DEBUG(LogCategory.LOADING, $"Available download URL: {catalogURL}");
                            }
                            else
                            {
                                strErr = "Check for non-compliant symbols.";
                            }
                        }
                        else
                        {
                            strErr = $"Invalid scheme: \"{scheme}\".";
                        }
                    }
                    else
                    {
                        strErr = "Missing scheme: \"http\" or \"https\".";
                    }

                    if (!String.IsNullOrEmpty(strErr))
                    {
                        // Each rejection becomes an exception so the catch below logs it and drops
                        // the URL. Any other exception raised while checking also drops that URL.
                        throw new UriFormatException($"Malformed URL: \"{catalogURL}\" - Error: {strErr}");
                    }
                }
                catch (Exception e)
                {
                    logger.DEBUG(LogCategory.LOADING, "Invalid URL", e);
                    _2remove.Add(catalogURL);
                }
            }
            catalogURLs.RemoveAll(x => _2remove.Contains(x));

            _bundleDownloader = GameTerminal.Instance.gameObject.GetComponentInChildren<BundlesDownloader>();
            // The list may be empty if every URL was removed. It is passed as it is, together with
            // the deploy, version and hacks settings.
            _bundleDownloader.InitializeAddressables(
                catalogURLs.ToArray(),
                Cabinet.model.deploy.Value,
                Cabinet.model.version.Value,
                OnInitializeAdressables,
                CabinetMain.Instance.gameBuildSettings.hacksEnabled);
        }

        /// <summary>
        /// On success it hides the download screen and asks for lobby info one second later. On any
        /// other status it enters the initialization retry loop.
        /// </summary>
        private void OnInitializeAdressables(BundlesInitializeResult result)
        {
            if (result.Status == BundlesDownloaderStatus.Succeeded)
            {
                screenController.downloadScreen.Disable();
                logger.PLAYER_INFO(GameLogCategory.LOADING, "Addressables initialization succeeded");

                _currentDownloadStep = DownloadStep.INITIALIZED;

                StopCoroutine(_lobbyInformationCoroutine);
                _lobbyInformationCoroutine = CallAfterSeconds(RequestLobbyInformation, 1);
            }
            else
            {
                OnInitializeAddressablesFailed();
            }
        }

        /// <summary>
        /// Re-runs InitializeAdressables every 5 seconds. This path keeps no attempt limit, so it
        /// repeats until initialization succeeds or the state exits.
        /// </summary>
        private void OnInitializeAddressablesFailed()
        {
            logger.PLAYER_ERROR(GameLogCategory.LOADING, "Addressables initialization failed. Retrying");
            _currentDownloadStep = DownloadStep.INITIALIZATION_FAILED;
            ActivateDownloadScreen();
            screenController.downloadScreen.SetTitle("Initialization Error");
            screenController.downloadScreen.SetMessage("Retrying");
            StopCoroutine(_initializeAdressablesCoroutine);
            _initializeAdressablesCoroutine = CallAfterSeconds(InitializeAdressables, 5);
        }

        /// <summary>
        /// Issues at most one lobby-info call at a time, and stores its id so OnGameEvent can match
        /// the reply. In operator mode no network call is made.
        /// </summary>
        private void RequestLobbyInformation()
        {
            if (CheckOperatorDownloadTriggered()) return;
            if (_callingLobbyInfo) return;

            _callingLobbyInfo = true;

            _currentDownloadStep = DownloadStep.WAITING_LOBBY_INFORMATION;

            _lobbyInfoCallId = Cabinet.network.lobbyInformation();
        }

        /// <summary>
        /// In operator mode it starts the download of the build's allowedGamesInBuild labels and
        /// returns true, which makes the caller skip the lobby request.
        /// </summary>
        private bool CheckOperatorDownloadTriggered()
        {
            if (CurrentDownloadMode != DownloadMode.OPERATOR) return false;

            DownloadBundles(CabinetMain.Instance.gameBuildSettings.allowedGamesInBuild);
            return true;
        }

        /// <summary>
        /// OnSingleBundleDownloaded copies any downloaded location whose path contains this folder
        /// and ends with this extension to persistent storage.
        /// </summary>
        public const string STREAMING_VIDEO_BUNDLE_PATH_PATTERN = "/Videos/";
        public const string STREAMING_VIDEO_BUNDLE_FILE_FORMAT = ".bytes";
        /// <summary>
        /// Each InsertRange goes to index 0, so the final order is hacked bundles (when hacks are
        /// enabled), then shared bundles, then the lobby game labels. For example, lobby labels
        /// [g1], shared [s1] and hacked [h1] give [h1, s1, g1].
        /// </summary>
        private string[] GetAllAllowedBundleLabels()
        {
            List<String> allowedBundleLabels = GameTerminal.Instance.GetAllowedLobbyGameLabels();
            allowedBundleLabels.InsertRange(0, BundlesUtils.SharedBundles);
            if (CabinetMain.Instance.gameBuildSettings.hacksEnabled)
            {
                allowedBundleLabels.InsertRange(0, BundlesUtils.HackedBundles);
            }
            return allowedBundleLabels.ToArray();
        }

        /// <summary>
        /// Keeps only the cached names that also appear in the allowed label list, in their cached
        /// order.
        /// </summary>
        private string[] GetAllowedBundlesFromCached(String[] cachedBundles)
        {
            var allowedBundleLabels = GetAllAllowedBundleLabels();
            return cachedBundles.Where(bundle => allowedBundleLabels.Contains(bundle)).ToArray();
        }

        /// <summary>
        /// Kept so that a failed download retries with exactly the same labels. In operator mode
        /// these are the build's games rather than the lobby's.
        /// </summary>
        private string[] _lastRequestedBundlesDownload;

        /// <summary>
        /// The callbacks are passed in the downloader's positional order, and null leaves a slot
        /// without a handler. Completion always arrives through OnDownloadBundlesFinished, which
        /// decides whether to retry.
        /// </summary>
        private void DownloadBundles(string[] gameLabels = null)
        {
            if (gameLabels == null)
            {
                gameLabels = GetAllAllowedBundleLabels();
            }

            _lastRequestedBundlesDownload = gameLabels;

            _currentDownloadStep = DownloadStep.DOWNLOADING;
            logger.DEBUG(GameLogCategory.LOADING, $"Requesting download of bundles:{String.Join(", ", gameLabels)}");

            screenController.openQuarterScreen.Disable();
            _bundleDownloader.DownloadBundles(
                gameLabels.ToArray(),
                null,
                OnUpdateCatalogs,
                null,
                null,
                OnGetDownloadSizes,
                OnSingleBundleDownloaded,
                null,
                OnDownloadBundlesFinished,
                OnDownloadBundlesProgress);
        }

        /// <summary>
        /// A progress tick at 0 percent only updates the message text and leaves the screen and
        /// title alone. From the first nonzero tick on, the download screen is shown, the title is
        /// set and the transfer rate is added, for example "2 of 5 - G - 40% - &lt;rate&gt;/s".
        /// </summary>
        private void OnDownloadBundlesProgress(BundlesDownloadProgress data)
        {
            String title = "";
            String message = data.Percent == 0
                ? $"{data.Count} of {data.Total} - {data.Group}"
                : $"{data.Count} of {data.Total} - {data.Group} - {data.Percent}% - {ByteSize.FromBytes(data.BytesPerSecond)}/s";

            if (data.Percent != 0)
            {
                ActivateDownloadScreen();
                title = "Baixando Pacotes";
            }


            if (!String.IsNullOrEmpty(title))
            {
                screenController.downloadScreen.SetTitle(title);
            }
            if (!String.IsNullOrEmpty(message))
            {
                screenController.downloadScreen.SetMessage(message);
            }

            logger.DEBUG(LogCategory.LOADING, message);
        }

        /// <summary>
        /// Only writes a line to the historical log. The outcome is handled in
        /// OnDownloadBundlesFinished.
        /// </summary>
        private void OnUpdateCatalogs(BundlesUpdateCatalogsResult result)
        {
            LogHelper.saveHistoricalLog(result.Status == BundlesDownloaderStatus.Succeeded ? "Catalog changes found" : "No Catalog changes");
        }

        private void OnGetDownloadSizes(BundlesGetDownloadSizeAsyncResult result)
        {
            if (result.Status == BundlesDownloaderStatus.Succeeded)
            {
                logger.DEBUG(LogCategory.LOADING, "DOWNLOAD SHARED BUNDLES STARTED");
                LogHelper.saveHistoricalLog("Bundles download started");
            }
        }

        /// <summary>
        /// Each matching location, such as "Assets/Videos/x.bytes", is loaded as a TextAsset and
        /// handed to OnVideoLoad. The path is copied into a local so each lambda keeps its own key.
        /// </summary>
        private void OnSingleBundleDownloaded(BundlesDownloaderCandidate bundle)
        {
            if (bundle.LocationIDs == null)
                return;

            foreach (var loc in bundle.LocationIDs)
            {
                String path = loc;
                if (path.Contains(STREAMING_VIDEO_BUNDLE_PATH_PATTERN) && path.EndsWith(STREAMING_VIDEO_BUNDLE_FILE_FORMAT))
                {
                    Addressables.LoadAssetAsync<TextAsset>(key: path).Completed += (AsyncOperationHandle <TextAsset> t) => OnVideoLoad(t, path);
                }
            }
        }

        /// <summary>
        /// Strips the leading "Assets/" from the key and writes the bytes under persistentDataPath.
        /// For example, "Assets/Videos/x.bytes" becomes &lt;persistentDataPath&gt;/Videos/x.bytes.
        /// The directory is created first, and the loaded asset is released after writing.
        /// </summary>
        private void OnVideoLoad(AsyncOperationHandle<TextAsset> textAsset, string key)
        {
            key = key.Substring("Assets/".Length);
            string path = Path.Combine(Application.persistentDataPath, key);
            logger.DEBUG(LogCategory.LOADING, $"Copying video to {path}");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, textAsset.Result.bytes);
            Addressables.Release(textAsset.Result);
        }

        /// <summary>
        /// The cached bundle list is stored on the model before any check, so it is updated even
        /// when the download fails.
        /// </summary>
        private void OnDownloadBundlesFinished(BundlesDownloaderResults result)
        {
            Cabinet.model.currentCachedBundles = result.GetCachedBundles();

            if (result.Status == BundlesDownloaderStatus.Failed)
            {
                // The checks run in order, and the first fatal one wins. An initialization failure
                // restarts Addressables initialization. A failed catalog check or catalog update
                // retries the download. Cache cleaning and download failures only log, and the
                // code falls through to use whatever is already cached.
                if (result.InitializeResult.Status == BundlesDownloaderStatus.Failed)
                {
                    const string errorInitializing = "Addressables initialization failed. Retrying";
                    OnBundlesDownloadFailed(errorInitializing, DownloadStep.INITIALIZATION_FAILED);
                    return;
                }
                if (result.CheckForCatalogUpdatesResult.Status == BundlesDownloaderStatus.Failed)
                {
                    const string errorCheckingForUpdates = "Couldn't check for catalog updates. Retrying";
                    OnBundlesDownloadFailed(errorCheckingForUpdates);
                    return;
                }
                if (result.UpdateCatalogsResult.Status == BundlesDownloaderStatus.Failed)
                {
                    const string errorUpdatingCatalogs = "Error updating catalogs. We can't load the Lobby knowing there're catalog updates available";
                    OnBundlesDownloadFailed(errorUpdatingCatalogs);
                    return;
                }
                if (result.CleanBundleCacheResult.Status == BundlesDownloaderStatus.Failed)
                {
                    var errorCleaningBundlesCache = $"Error clearing old bundles. Will try again later";
                    logger.WARNING(LogCategory.LOADING, errorCleaningBundlesCache);
                }
                if (result.GetDownloadSizeAsyncResult.Status == BundlesDownloaderStatus.Failed ||
                    result.DownloadDependenciesAsyncResult.Status == BundlesDownloaderStatus.Failed)
                {
                    var errorDownloadingBundles = "Error downloading bundles. Using already cached ones...";
                    LogHelper.saveHistoricalLog(errorDownloadingBundles);
                    logger.WARNING(LogCategory.LOADING, errorDownloadingBundles);
                }
            }

            var cachedBundles = result.GetCachedBundles();
            // Nothing cached at all means there is nothing to run, so the download is retried.
            if (cachedBundles.Length == 0)
            {
                const string errorCachingBundles = "There're no bundles cached. Retrying";
                OnBundlesDownloadFailed(errorCachingBundles);
                return;
            }

            string[] allowedBundlesFromCached = GetAllowedBundlesFromCached(cachedBundles);
            // Shared and hacked bundles alone are not enough. At least one allowed game bundle
            // must be cached. For example, if only shared bundles are cached, the filtered list is
            // empty and the download is retried.
            if (allowedBundlesFromCached.Where(e => !BundlesUtils.SharedBundles.Contains(e) && !BundlesUtils.HackedBundles.Contains(e)).ToArray().Length == 0)
            {
                const string errorCachingAllowedBundles = "There're no allowed bundles cached. Retrying";
                OnBundlesDownloadFailed(errorCachingAllowedBundles);
                return;
            }

            logger.DEBUG(LogCategory.LOADING, "DOWNLOAD SHARED BUNDLES COMPLETED");
            LogHelper.saveHistoricalLog("Bundles download completed");

            // Success is announced before the transition so listeners know game assets exist. In
            // operator mode the operator is also alerted.
            Cabinet.gameEvents.dispatch(GameEventType.GAME_ASSETS_AVAILABLE);
            if (CurrentDownloadMode == DownloadMode.OPERATOR)
            {
                Cabinet.gameEvents.dispatch(GameEventType.ALERT_OPERATOR, "Bundles Download Completed");
            }

            goToNextState();
        }

        /// <summary>
        /// Common retry path for download failures. It clears the lobby's game icons and then
        /// either hands off to the initialization retry or shows the error and retries the last
        /// requested labels after retryDelaySeconds. There is no attempt limit here.
        /// </summary>
        private void OnBundlesDownloadFailed(string errorMessage, DownloadStep failedStep = DownloadStep.DOWNLOAD_FAILED,
            int retryDelaySeconds = 3)
        {
            _currentDownloadStep = failedStep;

            HideGamesFromLobby();

            if (failedStep == DownloadStep.INITIALIZATION_FAILED)
            {
                OnInitializeAddressablesFailed();
                return;
            }

            ActivateDownloadScreen();
            screenController.downloadScreen.SetTitle("Download Error");
            screenController.downloadScreen.SetMessage(errorMessage);
            LogHelper.saveHistoricalLog(errorMessage);
            logger.ERROR(LogCategory.LOADING, errorMessage);

            // A fresh lobby-info request is added only when the stored lobby info is older than
            // _lobbyInfoCallDelaySeconds and this state is still active. Its CALL_SUCCESS triggers
            // another DownloadBundles alongside the retry scheduled below.
            if ((DateTime.Now - GameTerminal.Instance.lobbyInfoUpdateTime).TotalSeconds > _lobbyInfoCallDelaySeconds &&
                Cabinet.gameFSM.isInState(GameState.PREPARE_BUNDLES))
            {
                StopCoroutine(_lobbyInformationCoroutine);
                _lobbyInformationCoroutine = CallAfterSeconds(RequestLobbyInformation, 1);
            }

            StopCoroutine(_downloadBundlesCoroutine);
            _downloadBundlesCoroutine = CallAfterSeconds(() => DownloadBundles(_lastRequestedBundlesDownload), retryDelaySeconds);
        }

        /// <summary>
        /// Shows the download screen only while in PREPARE_BUNDLES and only if it is not already
        /// active, so late callbacks arriving after the state is left don't bring it up.
        /// </summary>
        private void ActivateDownloadScreen()
        {
            if (!screenController.downloadScreen.isActiveAndEnabled &&
                Cabinet.gameFSM.isInState(GameState.PREPARE_BUNDLES))
            {
                screenController.openQuarterScreen.Disable();
                screenController.downloadScreen.Activate();
            }
        }

        private void HideGamesFromLobby()
        {
            GameTerminal.Instance.lobbyUI?.RemoveAllGameIcons();
        }

        /// <summary>
        /// Undoes onStateEnter. Stopping the pending coroutines and unregistering the event
        /// callback keeps retries and late replies from acting after the state is left. The
        /// in-flight flag is cleared so the next entry can request again.
        /// </summary>
        public override void onStateExit()
        {
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.CUP_HOLDER);
            _callingLobbyInfo = false;
            StopPendingCoroutines();
            Cabinet.gameEvents.unregisterCallback(OnGameEvent);
            base.onStateExit();
            screenController.downloadScreen.Disable();
        }

        private void StopPendingCoroutines()
        {
            StopCoroutine(_lobbyInformationCoroutine);
            StopCoroutine(_initializeAdressablesCoroutine);
            StopCoroutine(_downloadBundlesCoroutine);
        }

        /// <summary>
        /// Cup-holder context handler. The cashout button opens the cash-out screen. A KEY_ON event
        /// opens the operator menu, and while that menu is open goToNextState waits instead of
        /// moving to the lobby.
        /// </summary>
        private void OnHardwareButtonCallback(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.BUTTON_DOWN:
                    if (controlEvent.action == ButtonAction.CASHOUT)
                    {
                        GameTerminal.Instance.screenController.cashOutScreen.Activate();
                    }

                    break;
                case ControlEventType.KEY_ON:
                    CabinetHelpers.goToOperatorMenu();
                    break;
            }
        }
    }
}
