/*
 * Base for buttons placed in the world, adding click sounds, text coloring and a faded/bright
 * color transition on top of GenericButton. Awake asks the subclass for a material instance once.
 * On each disabled-state change, FadeColor runs a curve coroutine that blends the material and
 * text, or just the text, between toggleButtonColor's bright and faded colors. The sound methods
 * play the clip collection and the single clip through SoundManager when one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


/// <summary>
/// Note: If you want a 3D Button, you require the following objects under the WorldButton hierarchy to work:
/// - Canvas (Screen space - Camera)
/// - Text/TPROText
/// </summary>
public abstract class WorldButtonBase : GenericButton
{
    [Header("WORLD BUTTON BASE")]
    [Space]
    [Header("Audio options - Collection has priority")]
    [Tooltip("Use this if you want multiple variable sounds")]
    [SerializeField]
    protected AudioClipCollection onClickSfx;

    [Tooltip("Use this if you want a single sound")]
    [SerializeField]
    protected CustomAudioClip onClickSfxSingle;


    [Header("Color options")]
    [Tooltip("Use this to create fade color effects on disable/enable")]
    [SerializeField]
    protected SE_LerpColor toggleButtonColor;

    [Tooltip("Use this to change target color lerp to only the button text")]
    [SerializeField]
    private bool toggleColorOnlyOnText;

    [Header("Text options - Unity text or TPM")]
    [SerializeField]
    private Text text;
    [SerializeField]
    private TMP_Text textTMP;

    //Button states
    protected Coroutine toggleButtonsRoutine;

    //Shader instance for COLOR fade 
    protected Material materialInstance;
    protected abstract Material GetMaterialInstance();

    public Text GetTargetText { get { return text; } }
    public TMP_Text GetTargetTPMText { get { return textTMP; } }

    protected override void Awake()
    {
        base.Awake();

        // Called after base.Awake and cached for the object's lifetime; a null result disables the
        // material fade.
        materialInstance = GetMaterialInstance();
    }
    protected virtual void Start() { }
    protected override void OnDisableChange()
    {
        base.OnDisableChange();

        FadeColor();
    }
    protected virtual void OnMouseUpSfxPlay()
    {
        // The two fields are checked independently, so with both assigned two sounds play, the
        // collection first. Nothing plays when SoundManager.Instance is null.
        if (onClickSfx != null)
        {
            SoundManager.Instance?.PlaySingle((CustomAudioClip)onClickSfx);
        }

        if (onClickSfxSingle != null)
        {
            SoundManager.Instance?.PlaySingle(onClickSfxSingle);
        }
    }
    protected virtual void OnMouseDownSfxPlay()
    {
        if (onClickSfx != null)
        {
            SoundManager.Instance?.PlaySingle((CustomAudioClip)onClickSfx);
        }

        if (onClickSfxSingle != null)
        {
            SoundManager.Instance?.PlaySingle(onClickSfxSingle);
        }
    }
    public void PlaySfx()
    {
        OnMouseDownSfxPlay();
    }
    protected override void SetMaterialColor(Color color)
    {
        materialInstance.color = color;
    }
    protected override void SetTextColor(Color color)
    {
        // Either or both text components may be set; unset ones are skipped.
        if (text)
        {
            text.color = color;
        }

        if (textTMP)
        {
            textTMP.color = color;
        }
    }
    public void FadeColor()
    {
        // Coroutines can't start on an inactive object, so an inactive button keeps its current
        // colors.
        if (!gameObject.activeInHierarchy) { return; }
        if (toggleButtonColor == null) { return; }
        if (materialInstance == null) { return; }

        // A new fade replaces the running one and starts from its own endpoint color, not from
        // where the old fade stopped.
        if (toggleButtonsRoutine != null)
        {
            StopCoroutine(toggleButtonsRoutine);
        }

        System.Func<float, Color> colorLerpFunc = null;
        System.Action<Color> setTargetColor = null;

        // The direction comes from Disabled at call time: disabling fades bright to faded,
        // enabling fades faded to bright.
        if (Disabled)
        {
            colorLerpFunc = (t) =>
            {
                 return Color.Lerp(toggleButtonColor.brightColor, toggleButtonColor.fadedColor, t);
            };
        }
        else
        {
            colorLerpFunc = (t) =>
            {
                return Color.Lerp(toggleButtonColor.fadedColor, toggleButtonColor.brightColor, t);
            };
        }

        if (!toggleColorOnlyOnText) 
        {
            setTargetColor = (color) => 
            {
                SetMaterialColor(color);
                SetTextColor(color);
            };
        }
        else
        {
            setTargetColor = (color) =>
            {
                SetTextColor(color);
            };
        }

        // The duration comes from getAdjustedSpeed and the shape from the curve. Each step colors
        // the target with the curve value v, so v = 0.5 gives the midpoint between the two colors.
        toggleButtonsRoutine = this.StartCoroutine(CoroutineUtility.CurveRoutine(toggleButtonColor.getAdjustedSpeed(), toggleButtonColor.curve, null,
        (t, v) =>
        {
            setTargetColor(colorLerpFunc(v));
        },
        () =>
        {
            // Disabled is read again at the end, so the final color matches the current state even
            // if it flipped during the fade.
            if (Disabled) 
            {
                setTargetColor(toggleButtonColor.fadedColor);
            }
            else 
            {
                setTargetColor(toggleButtonColor.brightColor);
            }
        }));
    }
}
