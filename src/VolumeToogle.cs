/*
 * Singleton for a three-level volume menu. At start it reads the saved level from the Cabinet game
 * model, marks the matching holder toggle, and pushes the level to the stored value, the
 * SoundManager master volume and OnVolumeValueChangedEvent. Opening the menu plays an animator
 * state and enables a click blocker. Update closes the menu on a click outside it, or after
 * maxTimeActivated seconds without the pointer over it. Unless displayAcrossAllFeatures is set,
 * the control fades out during big wins and during bonuses that don't use it, and fades back in
 * afterwards.
 */
using com.telbeno.cabinet;
using com.telbeno.common.log;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Animator))]
public class VolumeToogle : Singleton<VolumeToogle>
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(VolumeToogle));

    [SerializeField]
    bool displayAcrossAllFeatures = false;

    [SerializeField]
    private List<VolumeToogleHolder> listVolumeHolders = new List<VolumeToogleHolder>();

    [SerializeField]
    private float maxTimeActivated = 2f;

    [SerializeField]
    [Header("This object prevents sprite iteractions")]
    GameObject clickBlocker;

    public event Action<EVolumeToogleType> OnVolumeValueChangedEvent;

    AbstractGameController gameController => Singleton<AbstractGameController>.Instance;

    CanvasGroup canvasGroup;
    Animator animator;

    /// <summary>
    /// The scene's blocksRaycasts value, restored when the control fades back in after
    /// FadeOutVolumeControl turned it off.
    /// </summary>
    bool defaultBlockRaycasts;

    /// <summary>
    /// True for the first 1.5 seconds after Start, then set false by the delayed call there.
    /// </summary>
    public bool firstIteraction { get; protected set; }

    protected List<VolumeToogleHolder> ListVolumeHolders => listVolumeHolders;

    private bool isMenuActive;
    private bool isMouseOver;
    private float timer;

    private bool canInteract = true;

    private const string ANIMATION_TRANSITION_IN = "transition_in";
    private const string ANIMATION_TRANSITION_OUT = "transition_out";

    protected override void Awake()
    {
        base.Awake();

        canvasGroup = GetComponent<CanvasGroup>();
        animator = GetComponent<Animator>();

        // Assign values to holders
        if (listVolumeHolders != null)
        {
            // Types are assigned by position only when exactly three holders exist: High, Mid,
            // Low. With any other count the serialized types are kept.
            if (listVolumeHolders.Count == 3)
            {
                listVolumeHolders[0]?.SetVolumeToogleType(EVolumeToogleType.High);
                listVolumeHolders[1]?.SetVolumeToogleType(EVolumeToogleType.Mid);
                listVolumeHolders[2]?.SetVolumeToogleType(EVolumeToogleType.Low);
            }
        }

        defaultBlockRaycasts = canvasGroup.blocksRaycasts;
    }

    protected virtual void Start()
    {
        // Starts invisible; it becomes visible when the game-ready event calls
        // FadeInVolumeControl.
        canvasGroup.alpha = 0;
        clickBlocker.SetActive(false);
        gameController.OnGameReadyEvent += OnGameReady;
        if (!displayAcrossAllFeatures)
        {
            gameController.OnBonusTransitionInStart += OnBonusTransitionStart;
            gameController.OnBonusEndEvent += OnBonusEnd;

            if (gameController.Layout.BigWinUI)
            {
                gameController.Layout.BigWinUI.OnBigWinEnd += FadeInVolumeControl;
                gameController.Layout.BigWinUI.OnBigWinStart += FadeOutVolumeControl;
            }
        }

        // Set the initial volume
        EVolumeToogleType savedVolume = GetSavedVolume();
        // A saved value that matches no holder type leaves the toggles as they are, but SetVolume
        // below still applies the level.
        VolumeToogleHolder selectedHolder = listVolumeHolders.Find(x => x.GetVolumeToogleType() == savedVolume);
        firstIteraction = true;

        if (selectedHolder != null)
            selectedHolder.SetOn();

        SetVolume(savedVolume);

        InvokeAlternatives.Invoke(this, 1.5f, () =>
        {
            firstIteraction = false;
        }, false);
    }

    private void Update()
    {
        if (!isMenuActive) return;
        // While the pointer is over the menu, neither a click nor the timer closes it;
        // ExecuteOnMouseExit restarts the timer.
        if (isMouseOver) return;

        if (Input.GetMouseButtonDown(0))
        {
            animator.Play(ANIMATION_TRANSITION_OUT);
            isMenuActive = !isMenuActive;
            clickBlocker.SetActive(isMenuActive);
            timer = 0;
            return;
        }

        timer += Time.deltaTime;
        if (timer >= maxTimeActivated)
        {
            animator.Play(ANIMATION_TRANSITION_OUT);
            isMenuActive = !isMenuActive;
            clickBlocker.SetActive(isMenuActive);
            timer = 0;
        }

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (!displayAcrossAllFeatures)
        {
            Singleton<AbstractGameController>.IfInstanceNotNull(gameController =>
            {
                gameController.OnBonusTransitionInStart -= OnBonusTransitionStart;
                gameController.OnBonusEndEvent -= OnBonusEnd;
                if (gameController.Layout.BigWinUI)
                {
                    gameController.Layout.BigWinUI.OnBigWinEnd -= FadeInVolumeControl;
                    gameController.Layout.BigWinUI.OnBigWinStart -= FadeOutVolumeControl;
                }
                gameController.OnGameReadyEvent -= OnGameReady;
            });
        }
    }

    private void OnGameReady()
    {
        FadeInVolumeControl();
    }

    public virtual void SetVolume(EVolumeToogleType volumeType)
    {
        // The percentage from GetVolumeValue is scaled to 0..1 for the sound manager; for example,
        // Mid gives 50 and a master volume of 0.5.
        float volume = GetVolumeValue(volumeType);

        SetVolumeValue(volumeType);

        Singleton<SoundManager>.IfInstanceNotNull(soundManager =>
        {
            soundManager.MasterGroupVolume = volume / 100;
        });

        logger.PLAYER_DEBUG(GameLogCategory.DEFINITIONS, "Setting game volume to " + volumeType.ToString() + " at " + volume.ToString() + " percentage.");
    }

    public void TriggerButtonVolume(EVolumeToogleType volumeToggleType)
    {
        // Turns the matching holder on and every other holder off, so only one level shows as
        // selected.
        for (int i = 0; i < listVolumeHolders.Count; i++)
        {
            if (listVolumeHolders[i].GetVolumeToogleType() == volumeToggleType)
            {
                listVolumeHolders[i].SetOn();
                continue;
            }
            listVolumeHolders[i].SetOff();
        }
    }

    public static float GetVolumeValue(EVolumeToogleType volumeToogle)
    {
        switch (volumeToogle)
        {
            case EVolumeToogleType.Low:
                return 15f;

            case EVolumeToogleType.Mid:
                return 50f;

            case EVolumeToogleType.High:
                return 100f;
        }
        // Any other enum value falls back to full volume.
        return 100f;
    }

    public static EVolumeToogleType GetVolumeType(int volume)
    {
        // Only exact matches count: any stored value other than 15, 50 or 100, such as 30, maps to
        // Mid.
        switch (volume)
        {
            case 50:
                return EVolumeToogleType.Mid;
            case 15:
                return EVolumeToogleType.Low;
            case 100:
                return EVolumeToogleType.High;
        }
        return EVolumeToogleType.Mid;
    }

    protected void SetVolumeValue(EVolumeToogleType volumeToogle)
    {
        Cabinet.gameModel.playerVolume.Value = GetVolumeValue(volumeToogle);
        OnVolumeValueChangedEvent?.Invoke(volumeToogle);
    }

    public static EVolumeToogleType GetSavedVolume()
    {
        // The stored value is truncated to int before lookup, so 50.7 reads as 50 (Mid).
        return GetVolumeType(((int)Cabinet.gameModel.playerVolume.Value));
    }

    protected void FadeInVolumeControl()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = defaultBlockRaycasts;
        canInteract = true;

        // Shows the blocker again only if the menu is still open.
        clickBlocker.SetActive(isMenuActive);

        // While a big win is active, interaction comes back but the alpha fade is skipped.
        if (!gameController.Layout.BigWinActive)
        {
            StartCoroutine(CoroutineUtility.CurveRoutine(0.5f, (t, v) =>
            {
                canvasGroup.alpha = v;
            }));
        }

    }

    protected void FadeOutVolumeControl()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canInteract = false;

        // An open menu is closed first, so its state and blocker are not left on while the control
        // is hidden.
        if (isMenuActive)
        {
            animator.Play(ANIMATION_TRANSITION_OUT);
            isMenuActive = !isMenuActive;
            clickBlocker.SetActive(isMenuActive);
        }

        StartCoroutine(CoroutineUtility.CurveRoutine(0.5f, (t, v) =>
        {
            canvasGroup.alpha = 1 - v;
        }));
    }

    protected void OnBonusTransitionStart(BonusBase bonus)
    {
        if (!bonus.useVolumeControl)
        {
            FadeOutVolumeControl();
        }
    }

    protected void OnBonusEnd(BonusBase bonus)
    {
        if (!bonus.useVolumeControl)
        {
            FadeInVolumeControl();
        }
    }

    public void ToogleAnimation()
    {
        // Ignored while faded out, because FadeOutVolumeControl clears canInteract.
        if (!canInteract) return;

        if (isMenuActive)
        {
            animator.Play(ANIMATION_TRANSITION_OUT);
        }
        else
        {
            animator.Play(ANIMATION_TRANSITION_IN);
            EVolumeToogleType savedVolume = GetSavedVolume();
            VolumeToogleHolder selectedHolder = listVolumeHolders.Find(x => x.GetVolumeToogleType() == savedVolume);

            // Marks the holder for the currently saved level each time the menu opens.
            selectedHolder ?.SetOn();
        }

        isMenuActive = !isMenuActive;
        clickBlocker.SetActive(isMenuActive);

    }

    public void ExecuteOnMouseEnter()
    {
        isMouseOver = true;
    }

    public void ExecuteOnMouseExit()
    {
        isMouseOver = false;
        timer = 0;
    }
}
