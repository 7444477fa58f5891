/*
 * Shows the lobby and resets its UI without hiding other screens or logging, unlike the base
 * Activate. Disable hides the lobby UI before deactivating.
 */
using Lobby;
using UnityEngine;

public class LobbyScreen : GameTerminalScreen<LobbyScreen>
{
    [SerializeField] private LobbyUI lobbyUI;

    public override void Activate()
    {
        gameObject.SetActive(true);
        lobbyUI.ResetLobbyUI();
    }

    public override void Disable()
    {
        lobbyUI.Disable();
        gameObject.SetActive(false);
    }
}
