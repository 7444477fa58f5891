/*
 * A popping text that writes its string into a TextMeshProUGUI component.
 */
using TMPro;

public class PoppingTMProUGUI : PoppingTextBase
{
    [UnityEngine.SerializeField] private TextMeshProUGUI textField;

    public override void SetText(string value)
    {
        textField.text = value;
    }
}
