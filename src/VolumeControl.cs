/*
 * Controls the game's master volume through a slider that a toggle button opens and closes. The
 * value is stored in the cabinet game model and applied to AudioListener.volume. A CanvasGroup on
 * the same object fades out and stops taking input when a bonus transition or big win starts, and
 * comes back when a bonus or big win ends. Glow images can be switched fully on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using com.telbeno.cabinet;

public class VolumeControl : MonoBehaviour
{
    [SerializeField] private Slider volumeSlider;

    private CanvasGroup canvasGroup;

    [Header("Toggle Volume Button")]
    [SerializeField] private Image buttonImg;
    [SerializeField] private Image[] glows;
    [SerializeField] private Sprite offSprite;
    [SerializeField] private Sprite onSprite;
    [SerializeField] private AudioClipCollection onClickSfx;

    private bool volumeSliderState = false;

    private bool defaultBlockRaycasts = false;

    private void Awake()
    {
        // Requires a CanvasGroup on this object; its starting blocksRaycasts value is kept so that
        // fading back in restores it rather than forcing true.
        canvasGroup = GetComponent<CanvasGroup>();
        defaultBlockRaycasts = canvasGroup.blocksRaycasts;
    }

    private void Start()
    {
        // Called without sound, so startup closes the slider silently.
        DisableVolumeSlider();
        if(volumeSlider != null)
        {
            // Loads the stored master volume and applies it globally before the player touches the
            // slider.
            volumeSlider.value = Cabinet.gameModel.masterVolume.Value;
            AudioListener.volume = volumeSlider.value;
        }

        for (int i = 0; i < glows.Length; i++)
        {
            var img = glows[i];
            img.color = new Color(img.color.r, img.color.g, img.color.b, 0.0f);
        }
    }

    private void OnEnable()
    {
        // AbstractGameController.Instance and its Layout.BigWinUI must already exist when this
        // object is enabled; OnDisable removes the same four handlers.
        AbstractGameController.Instance.OnBonusTransitionInStart += OnBonusTransitionStart;
        AbstractGameController.Instance.OnBonusEndEvent += OnBonusEnd;
        AbstractGameController.Instance.Layout.BigWinUI.OnBigWinEnd += FadeInVolumeControl;
        AbstractGameController.Instance.Layout.BigWinUI.OnBigWinStart += FadeOutVolumeControl;

    }

    private void OnDisable()
    {
        AbstractGameController.Instance.OnBonusTransitionInStart -= OnBonusTransitionStart;
        AbstractGameController.Instance.OnBonusEndEvent -= OnBonusEnd;
        AbstractGameController.Instance.Layout.BigWinUI.OnBigWinEnd -= FadeInVolumeControl;
        AbstractGameController.Instance.Layout.BigWinUI.OnBigWinStart -= FadeOutVolumeControl;
    }

    public void OnVolumeSliderChange()
    {
        Cabinet.gameModel.masterVolume.Value = volumeSlider.value;
        AudioListener.volume = volumeSlider.value;
    }

    public void ToggleVolumeSlider()
    {
        // EnableVolumeSlider and DisableVolumeSlider also set this flag, so calling them directly
        // keeps the toggle in step.
        volumeSliderState = !volumeSliderState;

        if (volumeSliderState)
        {
            EnableVolumeSlider(true);
        }
        else
        {
            DisableVolumeSlider(true);
        }
    }

    public void EnableVolumeSlider( bool sound = false)
    {
        volumeSliderState = true;
        volumeSlider.gameObject.SetActive(true);
        buttonImg.sprite = onSprite;
        // The click sound plays only when it is asked for and a clip is assigned.
        if(sound == true && onClickSfx != null)
        {
            SoundManager.Instance?.PlaySingle(onClickSfx);
        }
    }
    public void DisableVolumeSlider(bool sound = false)
    {
        volumeSliderState = false;
        volumeSlider.gameObject.SetActive(false);
        buttonImg.sprite = offSprite;
        if (sound == true && onClickSfx != null)
        {
            SoundManager.Instance?.PlaySingle(onClickSfx);
        }
    }

    private void OnBonusTransitionStart(BonusBase bonus)
    {
        FadeOutVolumeControl();
    }

    private void OnBonusEnd(BonusBase bonus)
    {
        FadeInVolumeControl();
    }

    private void FadeInVolumeControl()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = defaultBlockRaycasts;

        // While a big win is still showing, input is restored but alpha stays where the fade-out
        // left it.
        if (!AbstractGameController.Instance.Layout.BigWinActive)
        {
            StartCoroutine(CoroutineUtility.CurveRoutine(0.5f, (t, v) =>
            {
                canvasGroup.alpha = v;
            }));
        }
        
    }

    private void FadeOutVolumeControl()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        // Input stops at once, while alpha falls over the 0.5 duration as 1 minus each curve
        // value.
        StartCoroutine(CoroutineUtility.CurveRoutine(0.5f, (t, v) =>
        {
            canvasGroup.alpha = 1.0f - v;
        }));
    }

    public void FadeGlowUP()
    {
        for (int i = 0; i < glows.Length; i++)
        {
            var img = glows[i];
            img.color = new Color(img.color.r, img.color.g, img.color.b, 1.0f);
        }
    }

    public void FadeGlowDown()
    {
        for (int i = 0; i < glows.Length; i++)
        {
            var img = glows[i];
            img.color = new Color(img.color.r, img.color.g, img.color.b, 0.0f);
        }
    }
}
