/*
 * Toggleable panel that shows the current ticket as JSON. While it is shown, it listens to the
 * local ticket controller's OnUpdate and refreshes the text on each update. Hiding removes the
 * listener and leaves the last text in place.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TicketJSONViewerController : MonoBehaviour
{
    [SerializeField] private GameObject viewerHolder;
    [SerializeField] private TMP_InputField jsonInput;
    [SerializeField] private Text buttonText;

    private bool active = false;

    private AbstractGameController gameController => Singleton<AbstractGameController>.Instance;
    private LocalTicketController ticketController => gameController.LocalTicketController;

    public void OnViewButtonToggle()
    {
        active = !active;
        SetActive(active);
    }

    public void SetActive(bool state)
    {
        active = state;
        viewerHolder.SetActive(active);
        buttonText.text = active ? "Hide JSON" : "Display JSON";
        UpdateEventListeners();
        UpdateJsonInputText();
    }

    private void UpdateEventListeners()
    {
        if (active)
        {
            // Subscribes to the local ticket controller whatever the input mode, so in Server or
            // TicketDummy mode its updates still refresh the text from those other sources.
            ticketController.OnUpdate += UpdateJsonInputText;
        }
        else
        {
            ticketController.OnUpdate -= UpdateJsonInputText;
        }
    }

    private void UpdateJsonInputText()
    {
        if (active)
        {
            jsonInput.text = GetCurrentTicketJSON();
        }
    }

    /// <summary>
    /// Server reads the terminal's current ticket, TicketDummy reads the dummy text asset, and
    /// every other mode asks the local ticket controller.
    /// </summary>
    private string GetCurrentTicketJSON()
    {
        if (gameController.SelectedInputMode == InputMode.Server)
        {
            return GameTerminal.Instance.currentTicket;
        }else  if(gameController.SelectedInputMode == InputMode.TicketDummy)
        {
            return gameController.DummyTicket.text;
        }
        return ticketController.GetCurrentTicketJSON();
    }
}
