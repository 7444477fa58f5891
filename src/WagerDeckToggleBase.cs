/*
 * Wager button that shows a wager and its maximum prize, reports presses through
 * OnWagerButtonPressed, and displays one of three graphics layers for its state. SetEnabled masks
 * the amounts and detaches the click handler when disabled, and restores both when enabled.
 */
using System;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(ImageButton))]
public class WagerDeckToggleBase : MonoBehaviour
{
    public int wagerValue { get; protected set; }

    public int maxPrizeValue { get; protected set; }

    public event Action<WagerDeckToggleBase> OnWagerButtonPressed;

    [SerializeField]
    protected TMP_Text wagerValueText;

    [SerializeField]
    protected TMP_Text maxPrizeValueText;

    [SerializeField]
    protected CanvasGroup defaultGraphicsCanvasGroup;

    [SerializeField]
    protected CanvasGroup selectedGraphicsCanvasGroup;

    [SerializeField]
    protected CanvasGroup playGraphicsCanvasGroup;

    [SerializeField]
    protected CustomAudioClip wagerSelectionClip;

    private CanvasGroup[] graphicsCanvasGroups;

    protected bool lastToggleIsOnValue;

    protected ImageButton button;

    public EButtonState state { get; private set; }

    protected virtual void Awake()
    {
        button = GetComponent<ImageButton>();
        // The order default, selected, play matters, because SetState shows the group whose index
        // equals the state's integer value.
        graphicsCanvasGroups = new CanvasGroup[]
        {
            defaultGraphicsCanvasGroup,
            selectedGraphicsCanvasGroup,
            playGraphicsCanvasGroup
        };
    }

    public virtual void SetValues(int wagerValue, int maxPrizeValue)
    {
        this.wagerValue = wagerValue;
        this.maxPrizeValue = maxPrizeValue;
        wagerValueText?.SetText(PulltabsUtility.FormatCash(wagerValue));
        maxPrizeValueText?.SetText(PulltabsUtility.FormatCash(maxPrizeValue));
    }

    public virtual void ExecuteWagerSound()
    {
        wagerSelectionClip?.Play();
    }

    public void SetState(EButtonState state)
    {
        this.state = state;
        for (int i = 0; i < graphicsCanvasGroups.Length; i++)
        {
            // For example, a state with value 1 leaves only selectedGraphicsCanvasGroup visible,
            // and a value outside 0 to 2 hides all three.
            graphicsCanvasGroups[i].alpha = i == (int) state ? 1f : 0f;
        }
    }

    protected virtual void OnButtonClicked()
    {
        this.OnWagerButtonPressed?.Invoke(this);
    }

    public virtual void SetEnabled(bool enabled)
    {
        this.button.Interactable = enabled;
        if (!enabled)
        {
            // The stored wager and prize stay unchanged while the texts are masked, so enabling
            // again shows them.
            wagerValueText?.SetText("$$$$$");
            maxPrizeValueText?.SetText("$$$$");
            button.onClick.RemoveListener(OnButtonClicked);
        }
        else
        {
            SetValues(this.wagerValue, this.maxPrizeValue);
            // Removing before adding keeps a single click listener when SetEnabled(true) is called
            // repeatedly.
            button.onClick.RemoveListener(OnButtonClicked);
            button.onClick.AddListener(OnButtonClicked);
        }
    }
}
