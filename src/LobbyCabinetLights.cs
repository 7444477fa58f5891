/*
 * Drives the cabinet lights while the lobby is shown, playing one light state when the credit
 * meter is zero and another when there is credit. It lets an operator choose those colours and a
 * rotation interval through UI controls whose values are saved to the cabinet model. Start
 * restores the controls from the model and subscribes to the terminal's lobby events. Entering the
 * lobby initializes the light controller and starts a loop that runs once per second. Leaving the
 * lobby stops that loop, and selecting a game loads that game's lights and plays its loading
 * light.
 */
using System.Collections;
using _Core._Scripts.Utility;
using System.Collections.Generic;
using TMPro;
using com.telbeno.cabinet;
using UnityEngine;

public class LobbyCabinetLights : MonoBehaviour
{
    /// <summary>
    /// Light names played for the two credit states; the dropdown setters and SetColorDefaults
    /// overwrite them with names from GetColorStringFromIndex.
    /// </summary>
    [SerializeField] private string noCashStateId;
    [SerializeField] private string cashStateId;

    [SerializeField] private TMP_Dropdown noCashOperatorDropdown;
    [SerializeField] private TMP_Dropdown cashOperatorDropdown;
    [SerializeField] private TMP_InputField rotateLightsInputField;

    private Coroutine lightRoutine;
    private CabinetLightController lightsController;
    private GameTerminal gameTerminal;

    /// subscribe also to the lobby exit event so we can stop this coroutine when we enter a game
    private void Start()
    {
        gameTerminal = GameTerminal.Instance;
        if (gameTerminal == null)
        {
            // Without a terminal nothing is subscribed and the controls keep their serialized
            // values.
            return;
        }

        gameTerminal.OnLobbyExitEvent += Instance_OnLobbyExitEvent;
        gameTerminal.OnLobbyEnterEvent += Instance_OnLobbyEnterEvent;
        gameTerminal.lobbyUI.OnSelectGameEvent += Instance_OnSelectGameEvent;
        cashOperatorDropdown.value = Cabinet.model.withCashLEDLightColor.Value;
        noCashOperatorDropdown.value = Cabinet.model.noCashLEDLightColor.Value;
        rotateLightsInputField.text = Cabinet.model.rotateLEDLightsFrequency.Value.ToString();
    }

    public void SetNoCashLobbyLightColorFromDropdown()
    {
        var colorIndex = noCashOperatorDropdown.value;
        var colorString = GetColorStringFromIndex(colorIndex);

        // The index is saved, not the name; the name is worked out again from the index.
        Cabinet.model.noCashLEDLightColor.Value = colorIndex;
        noCashStateId = colorString;
    }

    public void SetCashLobbyLightColorFromDropdown()
    {
        var colorIndex = cashOperatorDropdown.value;
        var colorString = GetColorStringFromIndex(colorIndex);

        Cabinet.model.withCashLEDLightColor.Value = colorIndex;
        cashStateId = colorString;
    }

    public void SetLightColorRotateFrequency()
    {
        var frequency = 0;
        var frequencyString = rotateLightsInputField.text;

        // An empty field leaves the stored frequency unchanged.
        if (string.IsNullOrEmpty(frequencyString))
        {
            return;
        }

        // Any integer is accepted, including a negative one, which the lobby loop treats like 0,
        // meaning no rotation.
        if (int.TryParse(frequencyString, out frequency))
        {
            Cabinet.model.rotateLEDLightsFrequency.Value = frequency;
            return;
        }

        // not empty and not parseable to int
        rotateLightsInputField.text = "0";
        // Text that is not an integer resets both the field and the stored value to 0, which turns
        // rotation off.
        Cabinet.model.rotateLEDLightsFrequency.Value = 0;
    }

    private string GetColorStringFromIndex(int colorIndex)
    {
        // The index order follows the dropdown order; any index outside 0 to 6 falls back to blue.
        return colorIndex switch
        {
            0 => "Lobby_Solid_Blue",
            1 => "Lobby_Solid_Cyan",
            2 => "Lobby_Solid_Green",
            3 => "Lobby_Solid_Orange",
            4 => "Lobby_Solid_Purple",
            5 => "Lobby_Solid_Red",
            6 => "Lobby_Solid_Yellow",
            _ => "Lobby_Solid_Blue"
        };
    }

    public void SetColorDefaults()
    {
        // Defaults: blue without credit, green with credit, and no rotation.
        noCashOperatorDropdown.value = 0;
        Cabinet.model.noCashLEDLightColor.Value = noCashOperatorDropdown.value;
        noCashStateId = GetColorStringFromIndex(noCashOperatorDropdown.value);

        cashOperatorDropdown.value = 2;
        Cabinet.model.withCashLEDLightColor.Value = cashOperatorDropdown.value;
        cashStateId = GetColorStringFromIndex(cashOperatorDropdown.value);

        rotateLightsInputField.text = "0";
        Cabinet.model.rotateLEDLightsFrequency.Value = 0;
    }

    private IEnumerator LobbyLights_Routine()
    {
        // Counts down by one each second while rotation is on, and at 0 it reloads and rotates.
        // With frequency 5 the first rotation comes on the sixth pass, about 5 seconds in, then
        // every 5 seconds. If rotation is switched on while the counter is 0, it rotates on the
        // next pass.
        var timeCounter = Cabinet.model.rotateLEDLightsFrequency.Value;

        while (gameObject.activeSelf)
        {
            if (Cabinet.model.rotateLEDLightsFrequency.Value > 0 && timeCounter == 0)
            {
                timeCounter = Cabinet.model.rotateLEDLightsFrequency.Value;
                RotateColors();
            }

            var cabAmount = Cabinet.model.credit_meter;
            // The IsPlaying checks keep the same state from restarting every second; when the
            // state changes, Play on the controller stops the other lights.
            if (cabAmount == 0 && !lightsController.IsPlaying(noCashStateId))
            {
                lightsController.Play(noCashStateId);
            }
            else if (cabAmount > 0 && !lightsController.IsPlaying(cashStateId))
            {
                lightsController.Play(cashStateId);
            }

            if (Cabinet.model.rotateLEDLightsFrequency.Value > 0)
            {
                timeCounter--;
            }

            yield return YieldInstructionUtility.RequestWaitForSeconds(1);
        }
    }

    private void Instance_OnLobbyExitEvent()
    {
        if (lightRoutine != null)
        {
            StopCoroutine(lightRoutine);
        }
    }

    private void Instance_OnLobbyEnterEvent()
    {
        // The controller is fetched and initialized here, so the select-game handler needs the
        // lobby to have been entered first.
        lightsController = CabinetLightController.Instance;
        lightsController.Initialize();
        if (lightRoutine != null)
        {
            StopCoroutine(lightRoutine);
        }

        // Any earlier loop is stopped first, so only one loop runs at a time.
        lightRoutine = StartCoroutine(LobbyLights_Routine());
    }

    private void Instance_OnSelectGameEvent(string gameTitle)
    {
        lightsController.InitializeGameLights(gameTitle);
        lightsController.Play("BaseGame_Loading");
    }

    // Unsubscribe from the delegates when destroyed
    private void OnDestroy()
    {
        if (gameTerminal != null)
        {
            gameTerminal.OnLobbyExitEvent -= Instance_OnLobbyExitEvent;
            gameTerminal.OnLobbyEnterEvent -= Instance_OnLobbyEnterEvent;
            gameTerminal.lobbyUI.OnSelectGameEvent -= Instance_OnSelectGameEvent;
        }
    }

    /// <summary>
    /// Moves each dropdown to its next option, wrapping from the last back to 0; only the dropdown
    /// values change here, not the stored light names.
    /// </summary>
    private void RotateColors()
    {
        //Noncash index rotation
        if (noCashOperatorDropdown.value == noCashOperatorDropdown.options.Count - 1)
        {
            noCashOperatorDropdown.value = 0;
        }
        else
        {
            noCashOperatorDropdown.value++;
        }

        //Cash index rotation
        if (cashOperatorDropdown.value == cashOperatorDropdown.options.Count - 1)
        {
            cashOperatorDropdown.value = 0;
        }
        else
        {
            cashOperatorDropdown.value++;
        }
    }
}
