/*
 * Drives an on-screen keyboard for a TextMeshPro input field. Key buttons append text at the end,
 * BackSpace drops the last character, and ShowLayout swaps which layout is visible along with the
 * close button.
 */
using UnityEngine;
using TMPro;

public class KeyboardScript_TMP : MonoBehaviour
{
    public TMP_InputField TextField;

    [SerializeField]
    private int caretPosition;

    [SerializeField]
    private GameObject closeButton, defaultLayout;

    public GameObject EngLayoutSml;

    public GameObject EngLayoutBig;

    public GameObject SymbLayout;

    void Start()
    {
        CloseAllLayouts();
    }

    void Update()
    {
        // The caret position is mirrored into a serialized field each frame, but typing ignores it
        // and always edits the end of the text.
        if(TextField != null)
            caretPosition = TextField.caretPosition;
    }

    public void alphabetFunction(string alphabet)
    {
        TextField.text = TextField.text + alphabet;
    }

    public void BackSpace()
    {
        if (TextField.text.Length > 0)
        {
            TextField.text = TextField.text.Remove(TextField.text.Length - 1);
        }
    }

    public void CloseAllLayouts()
    {
        EngLayoutSml.SetActive(false);
        EngLayoutBig.SetActive(false);
        SymbLayout.SetActive(false);
        closeButton.SetActive(false);
        // Closing the layouts counts as finishing the edit, so onEndEdit fires with the current
        // text, including once from Start and on every layout switch.
        if (TextField != null)
            TextField.onEndEdit.Invoke(TextField.text);
    }

    public void ShowLayout(GameObject layout)
    {
        CloseAllLayouts();
        layout.SetActive(true);
        closeButton.SetActive(true);
    }

    public void ShowDefaultLayout()
    {
        ShowLayout(defaultLayout);
    }

}
