/*
 * Custom dropdown built from a button that shows the current text and a panel of option buttons
 * cloned from a template. rebuild clears the panel and creates one clone per option, wiring each
 * clone to OnClickItem. OnClickItem sets the text, closes the panel and passes the chosen text to
 * every listener. A static reference tracks the open dropdown, so a click that opens one first
 * closes any other.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SimpleDropdown : MonoBehaviour
{
    [SerializeField]
    private List<string> options = new List<string>();
    public Button dropdownButton;
    public Image dropdownPanel;
    public Button templateButton;
    public int templateFontSize;
    public int templateHeight;
    public int templateLeft;
    public List<Action<string>> onValueChangeListener = new List<Action<string>>();
    /// <summary>
    /// Shared by all instances, set on open and cleared by any closeDropdown call.
    /// </summary>
    public static SimpleDropdown currentlyOpened;

    public void closeAnyOpeDropdownInScreen()
    {
        if (currentlyOpened != null)
        {
            currentlyOpened.closeDropdown();
        }
    }

    public void Awake()
    {
        rebuild();
        dropdownButton.onClick.AddListener(OnDropdownClick);
        // Requires at least one option at Awake, and the first option becomes the displayed text.
        setText(options[0]);
    }

    public void OnDestroy()
    {
        dropdownButton.onClick.RemoveListener(OnDropdownClick);
    }

    void OnDropdownClick()
    {
        if (isOpen)
        {
            closeDropdown();
        }
        else
        {
            closeAnyOpeDropdownInScreen();
            openDropdown();
        }
    }

    bool isOpen => dropdownPanel.gameObject.active;

    public void setOptions(List<string> options)
    {
        this.options = options;
        if (isOpen)
        {
            closeDropdown();
        }
        rebuild();
    }

    public void setText(string text)
    {
        dropdownButton.GetComponentInChildren<TMP_Text>().text = text;
        closeDropdown();
    }

    public string getText()
    {
        return dropdownButton.GetComponentInChildren<TMP_Text>().text;
    }

    void rebuild()
    {
        // The true argument includes inactive children, so hidden old options are removed too,
        // while the template is kept as the source for clones.
        foreach (Button button in dropdownPanel.gameObject.GetComponentsInChildren<Button>(true))
        {
            if (button.gameObject != templateButton.gameObject)
            {
                button.onClick.RemoveAllListeners();
                // Destroyed immediately rather than at the end of the frame, so old and new
                // options never sit in the panel together.
                DestroyImmediate(button.gameObject);
            }
        }
        foreach (string option in options)
        {
            Button newOption = Instantiate(templateButton);
            TMP_Text newOptionText = newOption.GetComponentInChildren<TMP_Text>();
            newOptionText.text = option;
            newOptionText.fontSize = templateFontSize;
            RectTransform rectText = newOptionText.GetComponent<RectTransform>();
            rectText.offsetMin = new Vector2(templateLeft, rectText.offsetMin.y);
            // Assigning parent this way keeps the world transform, so height and local scale are
            // set again afterward to fit the panel.
            newOption.transform.parent = dropdownPanel.transform;
            RectTransform rect = newOption.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, templateHeight);
            rect.localScale = Vector3.one;
            newOption.gameObject.SetActive(true);
            newOption.onClick.AddListener(() =>
            {
                OnClickItem(newOption);
            });
        }
    }

    void OnClickItem(Button option)
    {
        // The reported value is the clicked button's label text, so listeners receive the option
        // string itself.
        string value = option.GetComponentInChildren<TMP_Text>().text;
        setText(value);
        foreach (Action<string> action in onValueChangeListener)
        {
            action(value);
        }
    }

    void openDropdown()
    {
        dropdownPanel.gameObject.SetActive(true);
        currentlyOpened = this;
    }

    public void closeDropdown()
    {
        dropdownPanel.gameObject.SetActive(false);
        currentlyOpened = null;
    }

    public bool interactable
    {
        get
        {
            return dropdownButton.interactable;
        }
        set
        {
            dropdownButton.interactable = value;
            // Enabling the button closes whichever dropdown is currently open on screen, while
            // disabling it leaves any open dropdown as it is.
            if (dropdownButton.interactable)
            {
                closeAnyOpeDropdownInScreen();
            }
        }
    }
}
