/*
 * Button handlers for debug actions: showing or hiding the terminal's hardware debug panel,
 * cycling the simulated network delay, and forcing a return to the lobby.
 */
using UnityEngine;
using com.telbeno.common.log;

public class HackTools : MonoBehaviour
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(HackTools));

    GameTerminal gameTerminal => GameTerminal.Instance;
    AbstractGameController gameController => Singleton<AbstractGameController>.Instance;

    public void OnContextDisplayButton()
    {
        // The panel and network-delay actions do nothing unless a terminal exists and has hacks
        // enabled; the lobby action has no such check.
        if (gameTerminal && gameTerminal.isHacksEnabled)
        {
            GameObject display = gameTerminal.GetComponentInChildren<HardwareControlDebugPanel>(true).gameObject;

            display.SetActive(!display.activeSelf);
            logger.PLAYER_INFO(GameLogCategory.HACKS, "Toggling Context Display window to " + display.activeSelf);
        }
    }

    public void OnCycleSimulateNetWorkDelayButton()
    {
        if (gameTerminal && gameTerminal.isHacksEnabled)
        {
            gameTerminal.CycleSimulateNetworkDelay();
        }
    }

    public void OnForceBacktoLobbyButton()
    {
        logger.PLAYER_INFO(GameLogCategory.HACKS, "Force Lobby requested. Returning back to Lobby.");
        gameController.OnReturnToLobbyAction();
    }
}
