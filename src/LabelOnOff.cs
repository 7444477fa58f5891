/*
 * Shows an on/off state as an image color and, if configured, a text description. Setting isON
 * recolors the image, then updates the description, then stores the value; subclasses can override
 * either step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabelOnOff : MonoBehaviour
{

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private Image img;

    [Header("On/Off Textual Description")]
    [SerializeField]
    private TextMeshProUGUI textDescription;
    [SerializeField]
    protected string enabledDesc;
    [SerializeField]
    protected string disabledDesc;

    [Header("Colors")]
    [SerializeField]
    protected Color enabledColor;
    [SerializeField]
    protected Color disabledColor;

    private bool _isON;
    public bool isON
    {
        get { return _isON; }
        set
        {
            // The image is recolored on every assignment, even when the value does not change.
            SetOnOff(value);
            SetTextDesc(value);
            _isON = value;
        }
    }

    protected virtual void SetOnOff(bool state)
    {
        if (state)
        {
            img.color = enabledColor;
        }
        else
        {
            img.color = disabledColor;
        }
    }


    protected virtual void SetTextDesc(bool state)
    {
        // The description is written only when its text object exists and is active itself, and
        // the matching string is non-empty; otherwise the previous text stays.
        if (textDescription != null && textDescription.gameObject.activeSelf)
        {
            if (state && !string.IsNullOrEmpty(enabledDesc))
            {
                textDescription.text = enabledDesc;
            }
            else if (!state && !string.IsNullOrEmpty(disabledDesc))
            {
                textDescription.text = disabledDesc;
            }
        }
    }
}
