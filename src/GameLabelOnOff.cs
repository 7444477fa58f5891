/*
 * A toggle tile for one game. It shows the game tag, colours its image by on/off state and can
 * show an on or off text description. Setting isON updates the visuals before storing the value,
 * and subclasses can override both update steps.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLabelOnOff : MonoBehaviour
{
    [Header("References")]
    [SerializeField] TextMeshProUGUI label;
    [SerializeField] Image img;
    [SerializeField] Button btn;

    [Header("GAME TAG")]
    [SerializeField] private string gameTag;

    [Header("On/Off Textual Description")]
    [SerializeField] private TextMeshProUGUI textDescription;
    [SerializeField] protected string enabledDesc;
    [SerializeField] protected string disabledDesc;

    [Header("Colors")]
    [SerializeField] protected Color enabledColor;
    [SerializeField] protected Color disabledColor;

    bool _isON = false;
    public bool isON { 
        get
        {
            return _isON;
        }
        set 
        {
            // The visuals are refreshed even when the value is unchanged, so assigning the current
            // state still repaints the tile.
            SetOnOff(value);
            SetTextDesc(value);
            _isON = value;
        }
    }

    public Button Button
    {
        get
        {
            return btn;
        }
    }

    public string GameTitle
    {
        get
        {
            return gameTag;
        }
        set
        {
            gameTag = value;
            // The label follows every assignment, so the tag and the shown text stay equal.
            label.text = gameTag;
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
        // Skipped when there is no description object or it is inactive itself. An empty string
        // for the matching state leaves the previous text in place.
        if (textDescription != null && textDescription.gameObject.activeSelf)
        {
            if (state && !string.IsNullOrEmpty(enabledDesc))
            {
                textDescription.text = enabledDesc;
            } else if (!state && !string.IsNullOrEmpty(disabledDesc))
            {
                textDescription.text = disabledDesc;
            }
        }
    }
}
