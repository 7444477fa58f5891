/*
 * A popping text that writes its string into a world-space TextMeshPro component.
 */
using TMPro;

public class PoppingTextMeshPro : PoppingTextBase
{
    [UnityEngine.SerializeField] private TextMeshPro textField;

    public override void SetText(string value)
    {
        textField.text = value;
    }
}
