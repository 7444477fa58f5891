/*
 * Drives the lobby screen. It turns cabinet control events into paginator, cash-out and
 * operator-menu actions, builds the filtered game list for the icon grid, and plays a looping reel
 * of demo videos. ResetLobbyUI is the entry point, and it must run InitGameSettings first because
 * the icon grid, the video count and the video loop all read settingsFiltered. Video clips are
 * loaded through Addressables per game title. One dictionary keeps the clips and another keeps the
 * handles that must later be released. LoadGame hands off to the scene loader and sets
 * gameSelectionConfirmed, which blocks button input until the grid is rebuilt.
 */
namespace Lobby
{
    using com.telbeno.common.log;
    using com.telbeno.common.model;
    using com.telbeno.cabinet;
    using com.telbeno.cabinet.context;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using _Core._Scripts.Utility;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.UI;
    using UnityEngine.Video;
    using Spine.Unity;
    using UnityEngine.ResourceManagement.AsyncOperations;
    using com.telbeno.cabinet.network;

    public class LobbyUI : MonoBehaviour
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(LobbyUI));

        [SerializeField]
        [Header("New pagination system")]
        private LobbyGamesHandler lobbyGamesHandler;
        [field: SerializeField]
        public LobbyPaginatorV2 lobbyPaginator { get; private set; }
        public event Action<string> OnSelectGameEvent;

        [Header("Data Output")]
        [SerializeField]
        private Text creditsOutput;
        [SerializeField]
        private ImageButton cashoutButton;

        [SerializeField]
        [Header("Demo Video")]
        private bool clickableDemoVideo;
        [SerializeField]
        private CanvasGroup videoFadeCanvasGroup;
        [SerializeField]
        private LobbyDemoVideo demoVideo;
        [SerializeField]
        private LobbySettings settings;
        /// <summary>
        /// Runtime copy of settings, narrowed to the games this cabinet may show; rebuilt by each
        /// InitGameSettings call.
        /// </summary>
        private LobbySettings settingsFiltered = null;
        [SerializeField]
        private float transitionDuration;
        [SerializeField]
        private float logoStayTime = 1f;
        /// <summary>
        /// Index into the flattened list of all loaded clips; it survives across loop passes and is
        /// reset to 0 when the list shrinks below it.
        /// </summary>
        private int gameVideoCycler = 0;
        /// <summary>
        /// Reused buffer of entries to drop, filled before removal because a dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        List<KeyValuePair<string, VideoClip[]>> videosToRemove = new List<KeyValuePair<string, VideoClip[]>>();
        private Dictionary<string, VideoClip[]> gameVideoClipDictionary = new Dictionary<string, VideoClip[]>();
        /// <summary>
        /// Addressables handles per title, kept so each load can be released exactly once through
        /// releaseVideoclips.
        /// </summary>
        Dictionary<string, AsyncOperationHandle<IList<VideoClip>>> handleDictionary = new Dictionary<string, AsyncOperationHandle<IList<VideoClip>>>();


        [SerializeField]
        [Header("Lights")]
        private SkeletonGraphic lightSpine;
        private bool initialized;

        /// <summary>
        /// Set once a game is chosen; BUTTON_DOWN input is ignored until SetupIconGrid clears it.
        /// </summary>
        private bool gameSelectionConfirmed;

        private Coroutine videoRoutine;
        private bool videosInitialized;


        /// <summary>
        /// Acts only while the lobby owns the LOBBY_IDLE context, except that STATE_UPDATE always
        /// refreshes interactability so icons and cash-out get disabled when another context takes
        /// over.
        /// </summary>
        internal void OnControlEvent(ControlEvent controlEvent)
        {
            switch (controlEvent.type)
            {
                case ControlEventType.STATE_UPDATE:
                    {
                        bool isContextOwner = gameTerminal.hardwareControl.ContextOwner == ControlContext.LOBBY_IDLE;
                        bool cashoutActive = controlEvent.state.cashoutActive && !controlEvent.state.buttonBarBlocked;
						// Icons respond when play or select is active, for example playActive
						// true, selectActive false, buttonBarBlocked false.
						bool lobbyIconsInteractable = (controlEvent.state.playActive || controlEvent.state.selectActive) && !controlEvent.state.buttonBarBlocked;

                        lobbyPaginator.ForceIteractionDisable(!(lobbyIconsInteractable && isContextOwner));
                        setCashoutInteractable(cashoutActive && isContextOwner);

                        // The force-install flag is consumed by setting it false, so the install
                        // screen opens at most once per time the flag is raised. It does not open
                        // if Pix is already installed.
                        if (isContextOwner && Cabinet.model.pixForceInstall.Value)
						{
							Cabinet.model.pixForceInstall.Value = false;
							if (!Cabinet.model.IsPixInstalled)
							{
								gameTerminal.screenController.pixInstallScreen.Activate();
							}
                            break;
						}
						
                        break;
                    }
                case ControlEventType.BUTTON_DOWN:
                    {
                        if (gameTerminal.hardwareControl.ContextOwner != ControlContext.LOBBY_IDLE) break;
                        if (gameSelectionConfirmed) break;

                        // FORWARD cycles the selection, STOP confirms it and BACKWARD opens the
                        // cash-out screen.
                        if (controlEvent.action == ButtonAction.FORWARD)
                        {
                            lobbyPaginator.CycleSelectedGame();
                        }
                        else if (controlEvent.action == ButtonAction.STOP)
                        {
                            lobbyPaginator.ConfirmSelectedGame();
                        }
                        else if (controlEvent.action == ButtonAction.BACKWARD)
                        {
                            OnCashOutClick();
                        }
                        break;
                    }
                case ControlEventType.KEY_ON:
                    {
                        if (gameTerminal.hardwareControl.ContextOwner != ControlContext.LOBBY_IDLE) break;

                        if (controlEvent.action == ButtonAction.MENU)
                        {
                            CabinetHelpers.goToOperatorMenu();
                        }
                        break;
                    }
            }
        }


        private GameTerminal gameTerminal => GameTerminal.Instance;

        private void Start()
        {
            gameTerminal.ClearMultipleEventSystems();
        }

        private void OnEnable()
        {
            videoFadeCanvasGroup.alpha = 1;
            gameVideoClipDictionary = new Dictionary<string, VideoClip[]>();
            videosInitialized = false;
        }

        private void OnDisable()
        {
            // Stopping every coroutine also stops any Addressables wait in
            // LoadAndUnloadVideos_Routine, so its handles are released here instead of by that
            // routine.
            StopAllCoroutines();
            videoRoutine = null;
            // Restores the alpha that VideoLoop_Routine fades out from when it starts again.
            videoFadeCanvasGroup.alpha = 1;
            // releaseVideoclips changes handleDictionary, so a copy of its keys is iterated here.
            foreach (var key in handleDictionary.Keys.ToList())
            {
                releaseVideoclips(key);
            }
            gameVideoClipDictionary.Clear();
            videosInitialized = false;
        }

        private void OnDestroy()
        {
            PulltabsPlayer.Instance.OnCashUpdated -= OnCashUpdate;
        }

        public void ResetLobbyUI()
        {
            logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Resetting LOBBY UI");

            try
            {
                // InitGameSettings must run before SetupIconGrid and checkVideosToPlay because
                // both read settingsFiltered.
                gameTerminal.auxiliarCamera.SetActive(true);
                gameTerminal.auxiliarCamera2.SetActive(true);
                InitGameSettings();
                SetupIconGrid();

                // With a single game or an auto carousel, the game at the stored selected index is
                // loaded straight away. Passing null then clears that stored index.
                if (Cabinet.model.TotalAvaiableGames == 1 || Cabinet.model.ExecuteAutoCarrousel)
                {
                    LoadGame(settingsFiltered.Games[Cabinet.model.currentSelectedGameIndex]);
                    Cabinet.model.UpdateCurrentSelectedGameIndex(null);
                }

                if (gameTerminal.cabinetIntegration)
                {
                    gameTerminal.UpdateCurrentCredits();
                }

                // The grid is emptied, but settingsFiltered still lists the games, so the video
                // count below uses them.
                if (Cabinet.model.quarterNotOpened()) {
                    RemoveAllGameIcons();
                }

                // Subscription happens only on the first reset after creation or after Disable.
                // Removing before adding keeps at most one handler registered.
                if (!initialized)
                {
                    logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Initializing LOBBY");
                    OnCashUpdate();
                    PulltabsPlayer.Instance.OnCashUpdated -= OnCashUpdate;
                    PulltabsPlayer.Instance.OnCashUpdated += OnCashUpdate;
                    AudioListener.volume = Cabinet.gameModel.masterVolume.Value;
                    logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Lobby Initialized");
                    initialized = true;
                }

                var videosToPlay = checkVideosToPlay();

                // Starts the loop only if none is running, and stops a running loop when no videos
                // remain to play.
                if(videoRoutine == null && videosToPlay > 0) {
                    videoRoutine = StartCoroutine(VideoLoop_Routine());
				}
                else if(videosToPlay == 0 && videoRoutine != null) {
					StopCoroutine(videoRoutine);
                    videoRoutine = null;
				}
            }
            catch (Exception e)
            {
                logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Failed to initialize LOBBY");
                logger.PLAYER_ERROR(GameLogCategory.LOBBY, e.Message);
                logger.PLAYER_ERROR(GameLogCategory.LOBBY, e.StackTrace);
            }
        }

        /// <summary>
        /// Counts expected clips per title listed in lobby_ordering: 2 for BOTH and 1 for other
        /// modes. For example, three games with modes BOTH, HIGH and one title missing give 3. The
        /// count is always 0 without cabinet integration or when lobby_ordering is null.
        /// </summary>
        private int checkVideosToPlay() {
            int videoPlayCount = 0;

            for (int i = 0; i < settingsFiltered.Games.Length; i++)
            {
                var gameTitle = settingsFiltered.Games[i].gameTitle;
                if (GameTerminal.Instance.cabinetIntegration)
                {
                    var game = GameTerminal.Instance.lobbyInfo.lobby_ordering?.FirstOrDefault(g => g.title == gameTitle);
                    if (game != null)
                    {
                        if (game.iconMode == LobbyEntry.Mode.BOTH)
                            videoPlayCount+=2;
                        else
                            videoPlayCount++;
                    }
                }
            }

            return videoPlayCount;
        }

        public void RemoveAllGameIcons()
        {
            // An empty array clears the icon grid without touching settingsFiltered.
            lobbyGamesHandler.SetupNewGameData(new LobbyGameData[] {});
        }

        public void ResetLobbyCycler()
        {
            lobbyPaginator.ResetCycler();
        }

        public void Disable()
        {
            // Clearing the flag makes the next ResetLobbyUI resubscribe to cash updates and
            // refresh the credit text.
            initialized = false;
            PulltabsPlayer.Instance.OnCashUpdated -= OnCashUpdate;
        }

        private void OnCashUpdate()
        {
            string cash = FormatCash(PulltabsPlayer.Instance.CashAmount);

            if (creditsOutput != null)
            {
                creditsOutput.text = cash;
            }
        }

        public void OnCashOutClick()
        {
            gameTerminal.screenController.cashOutScreen.Activate();
        }

        private string FormatCash(int value)
        {
            // Inserts a space after the second character of the formatted amount.
            return PulltabsUtility.FormatCash(value, false).Insert(2, " ");
        }

        private void setCashoutInteractable(bool value)
        {
            cashoutButton.Interactable = value;
        }

        private void InitGameSettings()
        {
            // Instantiate clones the serialized asset, so the filtering below never changes the
            // asset itself.
            settingsFiltered = Instantiate(settings);
            settingsFiltered.Games = settingsFiltered.Games.Where(g => g.AvailableAtVersion).ToArray();

            if (gameTerminal.cabinetIntegration)
            {
                List<LobbyGameData> gamesList = new List<LobbyGameData>();
                // The order follows serverGameList. Server titles with no local match are dropped,
                // and a title repeated by the server adds the same local game again.
                foreach (string serverGame in gameTerminal.serverGameList)
                {
                    foreach (LobbyGameData localGame in settingsFiltered.Games)
                    {
                        if (localGame.gameTitle == serverGame)
                        {
                            gamesList.Add(localGame);
                            break;
                        }
                    }
                }

                var gamesAllowedToPlay = Cabinet.model.currentGamesAllowed.Value;

                // If the allowed list is empty, the result is no games at all, not an unfiltered
                // list.
                if (gamesAllowedToPlay.Count > 0 && gamesList.Count > 0)
                {
                    //Removing games not available because of patronMapping
                    for (int i = gamesList.Count - 1; i >= 0; i--)
                    {
                        if (!gamesAllowedToPlay.Contains(gamesList[i].gameTitle))
                        {
                            gamesList.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    gamesList = new List<LobbyGameData>();
                }

                List<string> availableGames = new List<string>();
                foreach (LobbyGameData game in gamesList)
                {
                    availableGames.Add(game.gameTitle);
                }

                settingsFiltered.Games = gamesList.ToArray();
                // The title list keeps the same order as settingsFiltered.Games, so an index found
                // in it by LoadGame also points at the matching grid entry.
                Cabinet.model.CurrentAvaliableGames = availableGames;
            }
        }

        private void SetupIconGrid()
        {
            gameSelectionConfirmed = false;
            lobbyGamesHandler.SetupNewGameData(settingsFiltered.Games);
        }

        private IEnumerator VideoLoop_Routine()
        {
            // Hide the video if there are no more images available to show
            yield return videoFadeCanvasGroup.FadeOutCanvas(this, transitionDuration, Interpolator.Get(QuavoVia.Easing.EaseStyle.CubicEaseInOut));

            while (true)
            {
                // Clips are refreshed on every pass so that games added or removed by a later
                // ResetLobbyUI show up in the reel.
                yield return LoadAndUnloadVideos_Routine();

                // Get all video clips
                List<VideoClip> totalVideoClips = new List<VideoClip>();
                foreach (var item in gameVideoClipDictionary.Values)
                {
                    totalVideoClips.AddRange(item);
                }

                if (totalVideoClips.Count == 0)
                {
                    //We check if the video is faded. If not, we do it
                    if (videoFadeCanvasGroup.alpha < 1)
                    {
                        yield return videoFadeCanvasGroup.FadeInCanvas(this, transitionDuration, Interpolator.Get(QuavoVia.Easing.EaseStyle.CubicEaseInOut));
                    }
                    // With no clips, the loop waits twice the transition time and then tries
                    // loading again.
                    yield return WaitForSecondsCustom.Get(transitionDuration * 2);
                }
                else
                {
                    if (videoFadeCanvasGroup.alpha >= 1)
                    {
                        // Not yielded, so the fade runs while the next clip is being prepared.
                        videoFadeCanvasGroup.FadeOutCanvas(this, transitionDuration, Interpolator.Get(QuavoVia.Easing.EaseStyle.CubicEaseInOut));
                    }

                    // Guards against the clip list having shrunk since the previous pass.
                    if (gameVideoCycler >= totalVideoClips.Count)
                    {
                        gameVideoCycler = 0;
                    }
                    var nextVideoClip = totalVideoClips[gameVideoCycler];
                    gameVideoCycler = GetNextVideoCycler(totalVideoClips);
                    yield return StartCoroutine(demoVideo.PrepareVideo(nextVideoClip));
                    demoVideo.PlayVideo();
                    // Waits until playback ends, then pauses 0.25 s before the next clip.
                    yield return new WaitWhile(() => demoVideo.videoPlayer.isPlaying);
                    demoVideo.videoPlayer.Stop();
					yield return WaitForSecondsCustom.Get(0.25f);
				}
            }
        }

        private IEnumerator LoadAndUnloadVideos_Routine()
        {
            videosToRemove.Clear();
            // Loop through all the video clips in the list and find the ones that are not needed
            foreach (var pair in gameVideoClipDictionary)
            {
                bool toRemove = true;
                for (int i = 0; i < settingsFiltered.Games.Length; i++)
                {
                    if (settingsFiltered.Games[i].gameTitle == pair.Key)
                    {
                        // this game is available, keep the clip available in the gameVideoClipDictionary
                        toRemove = false;
                        break;
                    }
                }

                // If all games clips are not present we want to remove the clip from the list
                if (toRemove)
                {
                    videosToRemove.Add(pair);
                    // Called once for each title being dropped, before its clips are released.
                    demoVideo.StopAndRemoveVideo();
                }
            }

            // Loop through the list of video clips we prepared to remove and remove them
            for (int j = 0; j < videosToRemove.Count; j++)
            {
                // Unload the resources for addressable
                releaseVideoclips(videosToRemove[j].Key);
                gameVideoClipDictionary.Remove(videosToRemove[j].Key);
            }

            List<string> locations = new List<string>();
            // Load the new video clips that are not present in the gameVideoClipDictionary
            for (int i = 0; i < settingsFiltered.Games.Length; i++)
            {
                var gameTitle = settingsFiltered.Games[i].gameTitle;

                var showGame = true;
                LobbyEntry game;
                if (GameTerminal.Instance.cabinetIntegration)
                {
                    game = null;
                    // The null-conditional length makes the comparison false when lobby_ordering
                    // is null, so the game is hidden.
                    for (int j = 0; j < GameTerminal.Instance.lobbyInfo.lobby_ordering?.Length; j++)
                    {
                        var entry = GameTerminal.Instance.lobbyInfo.lobby_ordering[j];
                        if(entry.title == gameTitle)
                        {
                            game = entry;
                            break;
                        }
                    }
                    showGame = game != null;
                }
                if (!gameVideoClipDictionary.ContainsKey(gameTitle) && showGame)
                {
                    locations.Clear();
                    if (settingsFiltered.Games[i].videos != null && settingsFiltered.Games[i].videos.Length > 0)
                    {
                        var gameMode = GameTerminal.Instance.lobbyInfo.getGameByTitle(gameTitle);

                        if (gameMode == null)
                        {
                            continue;
                        }

                        // HIGH or LOW loads only the path for the game's mode; any other mode,
                        // such as BOTH, loads both the LOW and HIGH paths. A game with no videos
                        // array falls back to LobbyVideoPath.
                        if (gameMode.iconMode == LobbyEntry.Mode.HIGH || gameMode.iconMode == LobbyEntry.Mode.LOW)
                        {
                            locations.Add(settingsFiltered.Games[i].getVideoPath(gameMode.mode));
                        }
                        else
                        {
                            locations.Add(settingsFiltered.Games[i].getVideoPath("LOW"));
                            locations.Add(settingsFiltered.Games[i].getVideoPath("HIGH"));
                        }
                    }
                    else
                    {
                        locations.Add(settingsFiltered.Games[i].LobbyVideoPath);
                    }
                    // A handle left by a load that was stopped midway is released first.
                    releaseVideoclips(gameTitle);
                    // Union loads every clip that matches any of the paths, and the final true
                    // releases dependencies if the load fails.
                    var videoHandle = Addressables.LoadAssetsAsync<VideoClip>(locations, a => { }, Addressables.MergeMode.Union, true);
                    // Add this asset to the dictionary for future deletion/addition requests as well
                    handleDictionary.Add(gameTitle, videoHandle);
                    yield return videoHandle;
                    // On failure the handle is released, so the title is retried on the next loop pass.
                    if (videoHandle.Status == AsyncOperationStatus.Succeeded)
                    {
                        gameVideoClipDictionary.Add(gameTitle, videoHandle.Result.ToArray());
                    }
                    else
                    {
                        releaseVideoclips(gameTitle);
                    }
                }
            }

            // Lets OnDemoVideoClicked look up the current clip once at least one load pass has
            // finished.
            videosInitialized = true;
        }
        /// <summary>
        /// Does nothing for an unknown title. Otherwise it releases the handle and drops its entry,
        /// so a later load may add the title again.
        /// </summary>
        private void releaseVideoclips(string gameTitle)
        {
            if (handleDictionary.ContainsKey(gameTitle))
            {
                Addressables.Release(handleDictionary[gameTitle]);
                handleDictionary.Remove(gameTitle);
            }
        }

        /// <summary>
        /// Advances and wraps the index. For example, with 3 clips, index 2 becomes 3, which wraps
        /// to 0.
        /// </summary>
        private int GetNextVideoCycler(List<VideoClip> videos)
        {
            int nextVideoCycler = gameVideoCycler;
            nextVideoCycler++;
            if (nextVideoCycler >= videos.Count)
            {
                nextVideoCycler = 0;
            }
            return nextVideoCycler;
        }

        public void LoadGame(LobbyGameData gameData)
        {
            // Load requests are refused unless the lobby owns the context and no GAME context is
            // present. Games not available at this version are also refused.
            if (GameTerminal.Instance.hardwareControl.ContextOwner != ControlContext.LOBBY_IDLE)
            {
                logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Cant start load game ", gameData.gameTitle + " because the application is not on lobby");
                return;
            }

            if (GameTerminal.Instance.hardwareControl.containsAny(ControlContext.GAME))
            {
                logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Cant start load game ", gameData.gameTitle + " because there is another game loading");
                return;
            }

            logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Loading game: ", gameData.gameTitle);

            if (!gameData.AvailableAtVersion)
            {
                return;
            }

            //Disabling the autocarrousel if a game is selected, so we do not get lost in the complete list of games
            if (!Cabinet.model.ExecuteAutoCarrousel)
            {
                // Stores the position of the title in CurrentAvaliableGames, which ResetLobbyUI
                // later uses to index settingsFiltered.Games.
                List<string> games = Cabinet.model.CurrentAvaliableGames;
                for (int i = 0; i < games.Count; i++)
                {
                    if (games[i].Equals(gameData.gameTitle))
                    {
                        Cabinet.model.UpdateCurrentSelectedGameIndex(i);
                        break;
                    }
                }
            }

            ResetLobbyCycler();
            gameTerminal.SelectGame(gameData.gameTitle);
            // Runs on the terminal object, so disabling this lobby component does not stop the
            // game load.
            gameTerminal.StartCoroutine(SceneLoader.LoadGame_Routine(gameData));
            Cabinet.model.ExecuteAutoCarrousel = false;

            gameSelectionConfirmed = true;

            OnSelectGameEvent?.Invoke(gameData.gameTitle);
        }

        public void OnDemoVideoClicked()
        {
            if (clickableDemoVideo && videosInitialized)
            {
                // A default pair has a null key when no loaded title owns the playing clip, and
                // the click is then ignored.
                var gameVideoClip = gameVideoClipDictionary.FirstOrDefault(e => e.Value.Contains(demoVideo.videoPlayer.clip));
                if (gameVideoClip.Key == null)
                {
                    return;
                }

                // First expects the title to still be in settingsFiltered.
                LobbyGameData gameData = settingsFiltered.Games.First(g => g.gameTitle == gameVideoClip.Key);
                logger.PLAYER_DEBUG(GameLogCategory.LOBBY, "Clicked on Demo Video, currently playing: " + gameData.gameTitle);
                LoadGame(gameData);
				LogHelper.saveHistoricalLog("CONFIRMED SELECTED GAME " + gameData.gameTitle);
			}
        }
    }
}
