/*
 * Shows an on/off state on a button by tinting its image with the inherited enabled or disabled
 * color and setting its text to ON or OFF.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class ButtonLabelOnOff : LabelOnOff
{
    public Button button;

    [SerializeField]
    private TextMeshProUGUI buttonText;

    protected override void SetOnOff(bool state)
    {
        if (state)
        {
            button.image.color = enabledColor;
            buttonText.text = "ON";
        }
        else
        {
            button.image.color = disabledColor;
            buttonText.text = "OFF";
        }
    }
}
