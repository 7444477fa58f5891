/*
 * Sets a label text and a description text on two TextMeshPro components, either one at a time or
 * both together through SetLabelDesc.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextLabel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI labelText;
    
    [SerializeField]
    private TextMeshProUGUI descTExt;

    public void SetLabel(string txt)
    {
        labelText.text = txt;
    }
    
    public void SetDesc(string txt)
    {
        descTExt.text = txt;
    }
    public void SetLabelDesc(string label, string desc)
    {
        SetLabel(label);
        SetDesc(desc);
    }
}
