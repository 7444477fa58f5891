/*
 * Turns taps on an on-screen touch bar into button events that are dispatched through an
 * IOEventManager. Each tap sends a fixed button name and ButtonAction. The controller survives
 * scene loads and is found lazily through Instance. configure must supply the event manager before
 * any tap handler runs, because sendButtonEvent dispatches through it. hideMode, lobbyMode and
 * gameMode choose which buttons are shown, and buttonLight decides which of them can be tapped.
 */
using com.telbeno.cabinet;
using com.telbeno.common.button;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using UnityEngine;
using UnityEngine.UI;

public class CabinetTouchBarController : MonoBehaviour {
  static readonly ILog logger = LoggerFactory.getLogger(typeof(CabinetTouchBarController));

  public Button cashoutButton;
  public Button selectButton;
  public Button changeWagerButton;
  public Button menuButton;
  public Button gameInfoButton;

  private IOEventManager eventManager;

  public void Awake() {
    DontDestroyOnLoad(gameObject);
  }

  private static CabinetTouchBarController _instance;

  public static CabinetTouchBarController Instance {
    get {
      if (_instance == null) {
        // Passing true also searches inactive objects. The result is cached once a controller is
        // found, so later calls skip the search.
        _instance = FindObjectOfType<CabinetTouchBarController>(true);
      }

      return _instance;
    }
  }

  public void configure(IOEventManager eventManager) {
    this.eventManager = eventManager;
  }

  // Use this for initialization
  void Start() {
    hideMode();
  }

  // Update is called once per frame
  public void Update() {
  }

  private void sendButtonEvent(IOEventType type, string name, ButtonAction action) {
    ButtonInfo buttonInfo = new ButtonInfo();
    buttonInfo.name = name;
    buttonInfo.buttonAction = action;
    // Only a MOUSE_BUTTON_DOWN event is marked as pressed; every other type reports released.
    buttonInfo.isPressed = (type == IOEventType.MOUSE_BUTTON_DOWN);

    eventManager.dispatch(new IOEvent(type, buttonInfo));
  }

  public void OnCashoutMouseDown() {
  }

  public void OnCashoutMouseUp() {
    // The whole press is sent on release, down first and then up, so each tap reaches listeners as
    // one complete press and release pair.
    sendButtonEvent(IOEventType.MOUSE_BUTTON_DOWN, "BUTTON1", ButtonAction.CASHOUT);
    sendButtonEvent(IOEventType.MOUSE_BUTTON_UP, "BUTTON1", ButtonAction.CASHOUT);
  }

  public void OnSelectMouseDown() {
  }

  public void OnSelectMouseUp() {
    sendButtonEvent(IOEventType.MOUSE_BUTTON_DOWN, "BUTTON3", ButtonAction.SPIN);
    sendButtonEvent(IOEventType.MOUSE_BUTTON_UP, "BUTTON3", ButtonAction.SPIN);
  }

  public void OnChangeWagerMouseDown() {
  }

  public void OnChangeWagerMouseUp() {
    sendButtonEvent(IOEventType.MOUSE_BUTTON_DOWN, "BUTTON4", ButtonAction.WAGER_CHANGE);
    sendButtonEvent(IOEventType.MOUSE_BUTTON_UP, "BUTTON4", ButtonAction.WAGER_CHANGE);
  }

  public void OnMenuMouseUp() {
    sendButtonEvent(IOEventType.MOUSE_BUTTON_DOWN, "BUTTON5", ButtonAction.MENU);
    sendButtonEvent(IOEventType.MOUSE_BUTTON_UP, "BUTTON5", ButtonAction.MENU);
  }

  public void OnGameInfoMouseUp() {
    sendButtonEvent(IOEventType.MOUSE_BUTTON_DOWN, "BUTTON6", ButtonAction.GAMEINFO);
    sendButtonEvent(IOEventType.MOUSE_BUTTON_UP, "BUTTON6", ButtonAction.GAMEINFO);
  }

  public void hideMode() {
    cashoutButton.gameObject.SetActive(false);
    selectButton.gameObject.SetActive(false);
    changeWagerButton.gameObject.SetActive(false);
    menuButton.gameObject.SetActive(false);
    gameInfoButton.gameObject.SetActive(false);
  }

  public void lobbyMode() {
    // Hiding everything first means only cashout and select stay visible, whatever mode was active
    // before.
    hideMode();

    cashoutButton.gameObject.SetActive(true);
    selectButton.gameObject.SetActive(true);
  }

  public void gameMode() {
    // All five buttons are shown, so no reset is needed beforehand.
    cashoutButton.gameObject.SetActive(true);
    selectButton.gameObject.SetActive(true);
    changeWagerButton.gameObject.SetActive(true);
    menuButton.gameObject.SetActive(true);
    gameInfoButton.gameObject.SetActive(true);
  }

  internal void buttonLight(ButtonAction action, bool on) {
    // A lit button becomes tappable and an unlit one is disabled; visibility is left unchanged.
    if (action == ButtonAction.CASHOUT) {
      cashoutButton.interactable = on;
    }

    // HardwareControl lights PLAY for the SPIN button, which also gates the menu, wager and info
    // buttons; actions other than CASHOUT and PLAY change nothing.
    if (action == ButtonAction.PLAY) {
      selectButton.interactable = on;
      menuButton.interactable = on;
      changeWagerButton.interactable = on;
      gameInfoButton.interactable = on;
    }
  }
}
