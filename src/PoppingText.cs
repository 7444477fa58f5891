/*
 * A popping text that writes its string into a legacy UI Text component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PoppingText : PoppingTextBase
{
    [SerializeField] private Text textField;

    public override void SetText(string value)
    {
        textField.text = value;
    }
}
