/*
 * Runs the modal game-information screen. ToggleHelpScreen opens it by entering a hardware control
 * context, rebuilding sections through Construct with the loading view up, filling them through
 * Populate either at once or via InvokeAlternatives.Invoke, and running FadeIN. Closing runs
 * FadeOUT and only then the exit callback. Populate fills every section and the game header from
 * the active game data, then ActivateCurrentSection ends loading. ToggleSection switches tabs, so
 * section indexes must agree across sections, sectionsLoadingDisabledIndex and currentSection.
 */
using System;
using System.Collections;
using QuavoVia.Easing;
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.cabinet;
using com.telbeno.cabinet.events;
using com.telbeno.cabinet.context;
using com.telbeno.common.model;
using com.telbeno.common.network;
using SlotsGame.SharedResources;

public class Help_MainController : MonoBehaviour
{
    // Per-Game References
    [Header("Per-Game References")]
    [SerializeField]
    private Help_ContentSection[] sections;
    [SerializeField]
    private int[] sectionsLoadingDisabledIndex = new[] { 1 };

    // Transition References
    [Header("Static References")]
    [SerializeField]
    private GameObject[] Canvases;

    [SerializeField]
    private float mainFrameLowerScale = 0.6f;
    [SerializeField]
    private float mainFrameHigherScale = 1.75f;

    [SerializeField]
    private Text sectionTitle;

    [SerializeField]
    private Text GameName;
    [SerializeField]
    private Text GameID;
    [SerializeField]
    private Text GameTickets;

    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Transform mainFrame;
    [SerializeField]
    private GameObject loading;
    [SerializeField]
    CustomAudioClip itemSelected_sfx;

    [SerializeField]
    CanvasGroup[] disabledWhenLoadingCanvasGroup;
    [SerializeField]
    CanvasGroup loadingCanvasGroup;

    // Dynamic Values
    private int currentSection = 0;

    private Vector3 lowerScale;
    private Vector3 higherScale;

    private const float transitionDuration = 0.5f;

    [SerializeField]
    private float fakeLoadingTime = 1f;

    /// <summary>
    /// Identifies the data update requested by FetchAndDisplayInfoRoutine, so
    /// OnActiveGameDataUpdated can keep that one from the game controller.
    /// </summary>
    private Guid helpGameInformationRequest = Guid.Empty;

    // Coroutines
    private Coroutine fadeRoutine;
    private Coroutine fetchAndDisplayInfoRoutine;

    private void Awake()
    {
        lowerScale = new Vector3(mainFrameLowerScale, mainFrameLowerScale, 1);
        higherScale = new Vector3(mainFrameHigherScale, mainFrameHigherScale, 1);

        // The screen starts fully hidden and non-interactive, with every canvas and every section
        // under them deactivated, until ToggleHelpScreen opens it.
        for (int i = 0; i < disabledWhenLoadingCanvasGroup.Length; i++)
        {
            disabledWhenLoadingCanvasGroup[i].alpha = 0;
        }

        loadingCanvasGroup.alpha = 0;

        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        foreach (var canvas in Canvases)
        {
            canvas.SetActive(false);

            foreach (var section in canvas.GetComponentsInChildren<Help_ContentSection>())
            {
                section.gameObject.SetActive(false);
            }
        }
    }

    public void Construct()
    {
        // Every section rebuilds itself, then the content groups are hidden and the loading view
        // shown until ActivateCurrentSection reverses this.
        foreach (var section in sections)
        {
            section.Constructor();
        }

        for (int i = 0; i < disabledWhenLoadingCanvasGroup.Length; i++)
        {
            disabledWhenLoadingCanvasGroup[i].alpha = 0;
        }

        loading.SetActive(true);
        loadingCanvasGroup.alpha = 1f;

        currentSection = 0;
    }

    public void Populate()
    {
        GameServerData gameServerData = PulltabsPlayer.Instance.ActiveGameData;

        if (gameServerData == null)
        {
            Debug.LogError("SERVER DATA NULL");
        }

        for (int i = 0; i < sections.Length; i++)
        {
            sections[i].Populate(gameServerData);
        }

        // Header texts come from the current paytable; ActivateCurrentSection then shows the
        // current section and ends loading.
        var paytable = gameServerData.GetCurrentPaytable();

        GameName.text = gameServerData.BeautifulGameName;
        GameID.text = "Número do Bilhete: " + paytable.FormId;
        GameTickets.text = $"Bilhetes em jogo: {paytable.TotalFlareTickets}";

        ActivateCurrentSection();
    }

    public void ToggleHelpScreen(bool _active)
    {
        // Opening is refused once a play has started; closing is always allowed.
        if (Cabinet.status.playStarted && _active)
        {
            return;
        }

        System.Action closeGameInfoCallback = null;

        if (GameTerminal.Instance.cabinetIntegration)
        {
            if (_active)
            {
                GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GIS_PROMPT, controlEvent =>
                {
                    // The handler acts only on a cancel button press, and only once a fade
                    // coroutine has been started.
                    if (controlEvent.type == ControlEventType.BUTTON_DOWN && controlEvent.action == ButtonAction.CANCEL && fadeRoutine != null)
                    {
                        CabinetHelpers.goToOperatorMenu();
                    }
                });

                Cabinet.gameFSM.DispatchEventInStates(GameEventType.GIS_REQUEST);
            }
            else
            {
                // Exit steps are deferred to the end of FadeOUT, so the exit event or context exit
                // happens after the screen is hidden.
                closeGameInfoCallback = delegate
                {
                    Cabinet.gameFSM.DispatchEventInStates(GameEventType.GIS_EXIT);
                };
            }
        }
        else if (_active)
        {
            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.GIS_PROMPT);
        }
        else
        {
            closeGameInfoCallback = delegate
            {
                GameTerminal.Instance.hardwareControl.contextExit(ControlContext.GIS_PROMPT);
            };
        }

        // Stopping the previous fade keeps an opening and a closing animation from writing scale
        // and alpha at the same time.
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        if (PulltabsPlayer.Instance.CabinetIntegration)
        {
            GameTerminal.Instance.ToggleGameInfo(_active);
        }

        if (_active == true)
        {
            Construct();
            Singleton<SoundManager>.Instance.PlaySingle(itemSelected_sfx);

            for (int i = 0; i < sections.Length; i++)
            {
                // Sections clear per-visit state, such as scroll positions, before being filled.
                sections[i].ResetState();
            }

            if (PulltabsPlayer.Instance.CabinetIntegration)
            {
                Populate();
            }
            else
            {
                // Outside cabinet integration, Populate is handed to InvokeAlternatives.Invoke
                // with fakeLoadingTime, so the loading view stays up until it runs.
                InvokeAlternatives.Invoke(this, fakeLoadingTime, Populate, false);
            }

            fadeRoutine = StartCoroutine(FadeIN());
        }
        else
        {
            fadeRoutine = StartCoroutine(FadeOUT(closeGameInfoCallback));
        }
    }

    void OnActiveGameDataUpdated(Guid guid)
    {
        // Updates that did not come from this screen's own request still reach the game
        // controller; the screen refills whenever the terminal reports being in game and a
        // controller exists.
        if (Singleton<AbstractGameController>.Instance != null && guid != helpGameInformationRequest)
        {
            Singleton<AbstractGameController>.Instance.OnActiveGameDataUpdated(guid);
        }

        if (GameTerminal.Instance.inGame() && Singleton<AbstractGameController>.Instance != null)
        {
            Populate();
        }
    }

    private IEnumerator FetchAndDisplayInfoRoutine()
    {
        yield return new WaitUntil(() => Cabinet.network.networkManager.currentStatus == NetworkManager.NetworkStatus.ONLINE);

        PulltabsPlayer.Instance.onGameUpdateSuccess = OnActiveGameDataUpdated;
        helpGameInformationRequest = PulltabsPlayer.Instance.UpdateActiveGameData();
    }

    public void Exit()
    {
        itemSelected_sfx?.Play();
        ToggleHelpScreen(false);
    }

    public void ToggleSection(int _newSection)
    {
        ToggleSection(_newSection, false);
    }

    public void ToggleSection(int _newSection, bool forceSection = false)
    {
        if (currentSection == _newSection && !forceSection)
            return;

        currentSection = _newSection;

        itemSelected_sfx?.Play();

        for (int i = 0; i < sections.Length; i++)
        {
            // While the loading view is up, only section 1 may be enabled, and only if it is the
            // one selected; every other choice leaves all sections off.
            if (loading.activeInHierarchy == true)
            {
                //Disable pages and animations while game is loading.
                sections[i].ToggleEnabled(i == _newSection && i == 1);
            }
            else
            {
                sections[i].ToggleEnabled(i == _newSection);
            }
        }

        sectionTitle.text = sections[currentSection].name;

        // With the default list {1}, choosing section 1 sets the loading overlay alpha to 0 and
        // returns, while choosing 0 or 2 sets it to 1.
        for (int i = 0; i < sectionsLoadingDisabledIndex.Length; i++)
        {
            if (currentSection == sectionsLoadingDisabledIndex[i])
            {
                loadingCanvasGroup.alpha = 0;
                return;
            }
        }

        loadingCanvasGroup.alpha = 1;
    }

    private void ActivateCurrentSection()
    {
        for (int i = 0; i < sections.Length; i++)
        {
            sections[i].ToggleEnabled(i == currentSection);
        }

        sectionTitle.text = sections[currentSection].name;

        // Reveals the content groups hidden by Construct and deactivates the loading object, so
        // later ToggleSection calls take the normal branch.
        for (int i = 0; i < disabledWhenLoadingCanvasGroup.Length; i++)
        {
            disabledWhenLoadingCanvasGroup[i].alpha = 1;
        }

        loading.SetActive(false);
    }

    private IEnumerator FadeIN()
    {
        // Canvases are activated with alpha 0 so nothing flashes before the tween; input is
        // enabled only after it completes.
        canvasGroup.alpha = 0;

        foreach (var canvas in Canvases)
        {
            canvas.SetActive(true);
        }

        yield return CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, transitionDuration), Interpolator.Get(EaseStyle.CubicEaseInOut), result =>
        {
            // With scales 0.6 and 1.75, an eased value of 0.5 gives a frame scale of 1.175.
            mainFrame.localScale = Vector3.Lerp(lowerScale, higherScale, result.value);
            canvasGroup.alpha = result.value;
        });

        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    private IEnumerator FadeOUT(Action closeGameInfoCallback = null)
    {
        // Hiding the current section first and cutting input at once stops clicks during the
        // shrink; canvases go inactive only after it, and then the callback runs.
        sections[currentSection].ToggleEnabled(false);

        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        yield return CoroutineUtility.FloatRoutine(AnimRoutineConfigFloat.Get(0, 1, transitionDuration), Interpolator.Get(EaseStyle.CubicEaseInOut), result =>
        {
            mainFrame.localScale = Vector3.Lerp(higherScale, lowerScale, result.value);
            canvasGroup.alpha = 1 - result.value;
        });

        foreach (var canvas in Canvases)
        {
            canvas.SetActive(false);
        }

        closeGameInfoCallback?.Invoke();
    }

    private void OnDestroy()
    {
        // Hands the update callback back to the game controller if one exists, otherwise clears
        // it, so it no longer points at this destroyed object.
        if (Singleton<AbstractGameController>.Instance != null)
        {
            PulltabsPlayer.Instance.onGameUpdateSuccess = Singleton<AbstractGameController>.Instance.OnActiveGameDataUpdated;
            return;
        }

        PulltabsPlayer.Instance.onGameUpdateSuccess = null;
    }
}
