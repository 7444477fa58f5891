/*
 * Drives a misc overlay: it shows a top-left info text, clears that text whenever the terminal
 * enters the lobby, and offers a key combination that steps a simulated network delay and copies
 * it into the network layer.
 */
using com.telbeno.cabinet;
using TMPro;
using UnityEngine;

public class OverlayMiscScreen : GameTerminalScreen<OverlayMiscScreen>
{
	[SerializeField]
	private TextMeshProUGUI topLeftInfo;

	[SerializeField]
	private TextMeshProUGUI simulatedNetworkDelay;

	void Start()
	{
		GameTerminal.Instance.OnLobbyEnterEvent += () => SetTopLeftInfo("");
	}

	public void SetTopLeftInfo(string text)
	{
		topLeftInfo.text = text;
	}

	public void DisplayTopLeftInfo(string text)
	{
		SetTopLeftInfo(text);
		ActivateOverlay();
	}

	void Update()
	{
		// The hotkey works only when both terminal flags are set, and only while Ctrl and Alt are
		// held and H is pressed in this frame.
		if (gameTerminal.cabinetIntegration && gameTerminal.isHacksEnabled)
		{
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.H))
			{
				gameTerminal.simulatedNetworkDelay += 500;
				// The delay cycles in 500 ms steps: 3500 becomes 4000, then 4000 becomes 4500 and
				// wraps to 0, which also blanks the lag label.
				if (gameTerminal.simulatedNetworkDelay > 4000)
				{
					gameTerminal.simulatedNetworkDelay = 0;
				}

				com.telbeno.common.network.NetworkManager.simulatedNetworkDelay = gameTerminal.simulatedNetworkDelay;
				simulatedNetworkDelay.text = gameTerminal.simulatedNetworkDelay > 0 ? $"Simulated Lag: {gameTerminal.simulatedNetworkDelay}ms" : "";
			}
		}
	}
}
