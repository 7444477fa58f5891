/*
 * Counts a cash figure from startValue to endValue as t advances and writes it, formatted, to a
 * text component. The TMP and UI Text subclasses differ only in how they assign the string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class LerpCashValueBase<T> : LerpComponentBase<T>
{
    public int incrementAmount = 55;
    public int endValue = 10000;
    public bool hideDecimals;
    public bool hideCents;

    public int startValue;

    [SerializeField] private bool resetOnAwake = true;

    private string cashText = string.Empty;

    protected T textComponent;

    protected abstract void SetText(string text);

    protected override void Awake()
    {
        base.Awake();

        if (resetOnAwake)
        {
            // Setting time runs UpdateTime, so the text starts out showing startValue; base.Awake
            // has already initialized the component by this point.
            time = 0;
        }
    }

    protected override void OnLerp(float t)
    {
        int value = 0;

        if (t < 0.995f)
        {
            // Snaps to multiples of incrementAmount: going from 0 to 10000 in steps of 55, t 0.5
            // gives 5000 / 55 ≈ 90.9, which rounds to 91, so 5005 is shown.
            value = Mathf.RoundToInt(Mathf.Lerp(startValue, endValue, t) / incrementAmount) * incrementAmount;
        }
        else
        {
            // Near the end the exact endValue is shown, because rounding to steps may never reach
            // it; 10000, for example, is not a multiple of 55.
            value = endValue;
        }

        // hideCents takes precedence over hideDecimals.
        if (hideCents)
        {
            cashText = PulltabsUtility.FormatCashNoCents(value);
        }
        else
        {
            cashText = PulltabsUtility.FormatCash(value, hideDecimals);
        }

        if (textComponent == null)
        {
            // Looked up here, on first use, because textComponent is separate from the base
            // class's component field.
            textComponent = GetComponent<T>();
        }

        SetText(cashText);
    }
}

[RequireComponentAttribute(typeof(TMP_Text))]
public sealed class LerpCashValueTMP : LerpCashValueBase<TMP_Text>
{
    protected override void SetText(string text)
    {
        textComponent.text = text;
    }
}

[RequireComponentAttribute(typeof(Text))]
public sealed class LerpCashValueUIText : LerpCashValueBase<Text>
{
    protected override void SetText(string text)
    {
        if (textComponent != null)
        {
            textComponent.text = text;
        }
    }
}
