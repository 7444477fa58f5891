/*
 * Labels a single dropdown setting and exposes its current text, item list and editability through
 * SimpleDropdown.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;



public class ParameterField : MonoBehaviour

{

    public TMP_Text label;

    public SimpleDropdown dropdown;

    public string SelectedText { get => dropdown.getText(); set => dropdown.setText(value); }

    public void setLabel(string text)

    {

        label.SetText(text, true);

    }

    public void setItems(List<string> items, int defaultIndex)

    {

        dropdown.setOptions(items);

        // defaultIndex must be a valid index into items, and the chosen item becomes the displayed
        // text.
        dropdown.setText(items[defaultIndex]);

    }

    public void setEditable(bool value)

    {

        dropdown.interactable = value;

    }

}
