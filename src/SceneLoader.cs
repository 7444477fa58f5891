/*
 * Loads a game's scene set in two stages. A static entry routine opens the game's loader scene,
 * marks the cabinet as loading and hands off to the SceneLoader found in the open scenes. That
 * object's LoadScenes coroutine loads every listed scene additively, activates them, removes the
 * loader scene and fades away the loading screen. While this runs, hardware input goes through
 * OnHardwareControl, and a failed scene load aborts through ForceBackToTheLobby. Three static
 * events mark scenes ready, fade start and fade end, in that order, and the finish callback then
 * hands input to the game.
 */
using System;
using com.telbeno.cabinet;
using Packages.telbeno_common.Runtime.Utils;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using Lobby;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

//-----------------------------------------------------------------

public class SceneLoader : MonoBehaviour
{
    //-----------------------------------------------------------------

    private static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger(typeof(SceneLoader));

    //-----------------------------------------------------------------

    public static event Action OnScenesLoadedEvent;
    public static event Action OnLoadScreenFadeStartEvent;
    public static event Action OnLoadScreenFadeEndEvent;

    /// <summary>
    /// Runs as a coroutine on this component. Precondition: ScenesToLoad holds at least one entry,
    /// because index 0 is read before any loading starts. finishAction runs only after a full
    /// success and is never called on a failed load.
    /// </summary>
    public IEnumerator LoadScenes(LobbyGameData gameData, Action finishAction = null)
    {
        // If no LoadingScreen is found, the game's loading screen prefab is not built, and the
        // later fade and destroy steps are skipped.
        LoadingScreen loadingScreen = FindObjectOfType<LoadingScreen>();
        LoadingScreenModule[] loadingScreenModules = new LoadingScreenModule[0];

        if (gameData.loadingScreenPrefab != null && loadingScreen)
        {
            GameObject loadingScreenLoaded = Instantiate(gameData.loadingScreenPrefab, loadingScreen.transform);
            loadingScreenModules = loadingScreenLoaded.GetComponentsInChildren<LoadingScreenModule>();

            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "LOADING SCREEN " + gameData.gameTitle + " Created");
        }

        yield return YieldInstructionUtility.RequestWaitForSeconds(gameData.startDelay);

        // The clock starts after the start delay, so the logged time counts only loading and
        // activation, in unscaled seconds. For example, a start at 10.0 and an end at 12.5 logs
        // 2.50 seconds.
        var startTime = Time.unscaledTime;

        var loadedScenes = new List<SceneInstance>();

        string[] scenesToLoad = gameData.ScenesToLoad;

        //this to grab key of the cabinet
        var mainScene = scenesToLoad[0];

        // Collect all required scenes
        for (int i = 0; i < scenesToLoad.Length; i++)
        {
            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Loading scene " + scenesToLoad[i]);

            // Scenes load one at a time in array order, each waiting for the previous one. Results
            // are collected so that activation can happen afterwards in the same order.
            var loadOperation = scenesToLoad[i].LoadSceneAsync(LoadSceneMode.Additive);
            yield return loadOperation;

            bool success = loadOperation.Status == AsyncOperationStatus.Succeeded;

            logger.PLAYER_DEBUG(GameLogCategory.LOADING,
                $"Loaded Scene {scenesToLoad[i]}{(success ? " succeeded" : " failed")}");

            if (success)
            {
                loadedScenes.Add(loadOperation.Result);
            }
            else
            {
                logger.PLAYER_ERROR(GameLogCategory.LOADING, $"Failed to load Scene {scenesToLoad[i]}");

                if (loadOperation.OperationException != null)
                {
                    logger.PLAYER_ERROR(GameLogCategory.LOADING,
                        $"Exception: {loadOperation.OperationException.Message}");
                    logger.PLAYER_ERROR(GameLogCategory.LOADING,
                        $"Stacktrace: {loadOperation.OperationException.StackTrace}");
                }

                // The first failure ends the whole load. Input control goes back to the lobby, the
                // loader scene is unloaded and the coroutine stops, so later scenes are not
                // attempted and no events or finishAction fire.
                yield return ForceBackToTheLobby(gameData.LoaderSceneName);
                yield return SceneManager.UnloadSceneAsync(gameData.LoaderSceneName);
                
                
                yield break;
            }
        }

        yield return YieldInstructionUtility.WaitForEndOfFrame;

        // Activate Scenes
        for (int i = 0; i < loadedScenes.Count; i++)
        {
            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Activating scene " + loadedScenes[i].Scene.name);

            // Activation is awaited scene by scene, which keeps the load order.
            yield return loadedScenes[i].ActivateAsync();

            // The scene named by the first entry becomes the active scene right after the first
            // activation, before any other scene is activated.
            if (i == 0)
            {
                //this check to enabled up the camera of cabinets with splitted camera
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(mainScene));
            }
        }

        yield return YieldInstructionUtility.WaitForEndOfFrame;

        GameTerminal.Instance.auxiliarCamera.SetActive(false);
        GameTerminal.Instance.auxiliarCamera2.SetActive(false);

        logger.DEBUG(com.telbeno.common.log.LogCategory.LOAD,
            string.Format("SUCCESSFULLY LOADED {0} in {1:0.00} seconds", gameData.name,
                Time.unscaledTime - startTime));

        logger.PLAYER_DEBUG(GameLogCategory.LOADING,
            string.Format("SUCCESSFULLY LOADED {0} in {1:0.00} seconds", gameData.name,
                Time.unscaledTime - startTime));

        yield return YieldInstructionUtility.RequestWaitForSeconds(gameData.endDelay);

        // This object runs the coroutine, and if it or the loading screen lives in the loader
        // scene, unloading that scene would destroy it and cut the coroutine short. Moving both
        // out first lets the remaining steps run.
        DontDestroyOnLoad(gameObject);

        if (loadingScreen)
        {
            DontDestroyOnLoad(loadingScreen.gameObject);
        }

        // Unload Loader Scene
        yield return SceneManager.UnloadSceneAsync(gameData.LoaderSceneName);

        // Only when both terminal flags are set and a LocalTicketController exists does loading
        // wait for it to cache its data, and it does so before any listener hears that the scenes
        // are loaded.
        if (GameTerminal.Instance.isHacksEnabled && GameTerminal.Instance.cacheLocalTicketsDuringSceneLoading)
        {
            LocalTicketController localTicketController = Singleton<AbstractGameController>.Instance.LocalTicketController;
            if(localTicketController != null)
            {
                yield return localTicketController.CacheAllDataBaseModel();
            }
           
        }

        // Signals fire in this order: scenes loaded, then the wait on the game controller's
        // LoadScreenWait, then fade start, the fade itself, destruction, fade end and finally
        // finishAction.
        OnScenesLoadedEvent?.Invoke();

        yield return Singleton<AbstractGameController>.Instance.LoadScreenWait();

        OnLoadScreenFadeStartEvent?.Invoke();

        // The fade runs as a nested coroutine on this component and is awaited until it completes.
        if (loadingScreen)
        {
            // Fade out and destroy Loading Screen
            yield return StartCoroutine(loadingScreen.FadeOut());
        }
        
        
        // The screen is checked again because it may have been destroyed during the fade. Unity's
        // null check then reports false, the error is logged and this SceneLoader object stays in
        // place.
        if (loadingScreen)
        {
            Destroy(loadingScreen.gameObject);
            // Destroy takes effect at the end of the frame, so the fade-end event and finishAction
            // below still run in this step.
            Destroy(gameObject);

            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "LOADING SCREEN " + gameData.gameTitle + " Destroyed");
        }
        else
        {
            logger.PLAYER_ERROR(GameLogCategory.LOADING,
                "LOADING SCREEN " + gameData.gameTitle + " lost reference so cant be destroyed");
        }

        OnLoadScreenFadeEndEvent?.Invoke();
        finishAction?.Invoke();
    }

    /// <summary>
    /// Abort path. It clears the loading flag and leaves the GAME_LOADING input context before
    /// asking the terminal for the lobby, then yields one frame.
    /// </summary>
    public IEnumerator ForceBackToTheLobby(string loaderSceneName)
    {
        logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Aborting game loading and going back to the lobby!");

        Cabinet.status.isGameLoading = false;
        GameTerminal.Instance.hardwareControl.contextExit(com.telbeno.cabinet.context.ControlContext.GAME_LOADING);
        GameTerminal.Instance.RequestLobby();

        yield return null;
    }

    /// <summary>
    /// Static entry point that the caller must run as a coroutine. With additive false, the loader
    /// scene replaces every open scene, and a non-empty sceneToUnload is unloaded after the loader
    /// scene is in. It returns as soon as LoadScenes has started, without waiting for it, so
    /// completion is signalled only through the callback below.
    /// </summary>
    public static IEnumerator LoadGame_Routine(Lobby.LobbyGameData gameData, bool additive = true,
        string sceneToUnload = "")
    {
        Cabinet.status.isGameLoading = true;
        // Entering GAME_LOADING routes hardware input to OnHardwareControl until the completion
        // callback or ForceBackToTheLobby exits this context.
        GameTerminal.Instance.hardwareControl.contextEnter(
            com.telbeno.cabinet.context.ControlContext.GAME_LOADING, OnHardwareControl);

        logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Loading " + gameData.LoaderSceneName + " scene");

        if (additive)
        {
            yield return SceneManager.LoadSceneAsync(gameData.LoaderSceneName, LoadSceneMode.Additive);
        }
        else
        {
            yield return SceneManager.LoadSceneAsync(gameData.LoaderSceneName, LoadSceneMode.Single);
        }


        if (string.IsNullOrEmpty(sceneToUnload) == false)
        {
            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Unloading " + sceneToUnload + " scene");

            yield return SceneManager.UnloadSceneAsync(sceneToUnload);
        }

        // Execute Swap
        var sceneLoader = FindObjectOfType<SceneLoader>();
        // The coroutine runs on the SceneLoader found after the loader scene has loaded, so that
        // object owns the rest of the work.
        sceneLoader.StartCoroutine(sceneLoader.LoadScenes(gameData, () =>
        {
            Cabinet.gameEvents.dispatch(com.telbeno.cabinet.events.GameEventType.AttractCurrentGameChanged, null);

            logger.PLAYER_DEBUG(GameLogCategory.LOADING, "Selected game loading is now complete!");

            // Completion callback. It clears the loading flag and swaps the input context from
            // GAME_LOADING to GAME, which routes input straight to the game controller's own
            // handler.
            Cabinet.status.isGameLoading = false;
            GameTerminal.Instance.hardwareControl.contextExit(
                com.telbeno.cabinet.context.ControlContext.GAME_LOADING);
            GameTerminal.Instance.hardwareControl.contextEnter(
                com.telbeno.cabinet.context.ControlContext.GAME,
                GameTerminal.Instance.GameController.OnHardwareControl);
        }));
    }

    /// <summary>
    /// While loading, only BUTTON_DOWN events reach the game controller, and none do while no
    /// controller exists.
    /// </summary>
    public static void OnHardwareControl(com.telbeno.cabinet.context.ControlEvent controlEvent)
    {
        if (controlEvent.type == com.telbeno.cabinet.context.ControlEventType.BUTTON_DOWN &&
            GameTerminal.Instance.GameController != null)
        {
            GameTerminal.Instance.GameController.OnHardwareControl(controlEvent);
        }
    }
}
