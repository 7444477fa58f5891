/*
 * Cycling selector over a list of mode names passed to Setup, showing the chosen name and raising
 * onSelectionChange with its index. Setup also subscribes to the game controller so the control
 * buttons become non-interactive and greyed out while a play runs, and are restored when the game
 * goes idle. Setup must run before those events fire, since it builds the button text lookup they
 * rely on.
 */
using com.telbeno.common.log;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModeSelector : MonoBehaviour
{
	private static readonly ILog logger = LoggerFactory.getLogger(typeof(ModeSelector));

	[SerializeField] private TextMeshProUGUI output;

    [SerializeField] private Button[] controlButtons = new Button[0];
    private Color disabledColor = new Color(.8f, .8f, .8f, .4f);
    private string[] modes;
    private TMP_Text[] controlButtonTexts;

	[Serializable]
	public class SelectionEvent : UnityEvent<int>
	{
	}

	public int SelectedIndex { get; private set; }

	[Space(10)]
	public SelectionEvent onSelectionChange;

	public string Selected 
	{
		get
		{
			// Returns an empty string when Setup has not run or SelectedIndex is past the end of
			// the list.
			if (modes != null && modes.Length > SelectedIndex)
			{
				return modes[SelectedIndex];
			}

			return "";
		}
	}

	public void Setup(string[] modes)
	{
		this.modes = modes;

		if (modes.Length > 0)
		{
			output.text = modes[0];
		}

        InitializeControlButtonTexts();
        Singleton<AbstractGameController>.Instance.OnPlayStartEvent += DisableControlButtons;
        Singleton<AbstractGameController>.Instance.OnGameIdleEvent += EnableControlButtons;
    }

    private void OnDestroy()
    {
		if (Singleton<AbstractGameController>.Instance)
		{
            Singleton<AbstractGameController>.Instance.OnPlayStartEvent -= DisableControlButtons;
            Singleton<AbstractGameController>.Instance.OnGameIdleEvent -= EnableControlButtons;
        }
    }

    public void ChangeMode(int value)
    {
		SelectedIndex += value;
		if (modes != null && modes.Length > 0)
		{
			// Wraps once in each direction: with 3 modes, index 2 plus 1 gives 3, which becomes 0,
			// and index 0 minus 1 gives -1, which becomes 2.
			if (SelectedIndex >= modes.Length)
			{
				SelectedIndex -= modes.Length;
			}

			if (SelectedIndex < 0)
			{
				SelectedIndex += modes.Length;
			}

			output.text = modes[SelectedIndex];
			logger.PLAYER_DEBUG(GameLogCategory.HACKS, "User changed INPUT MODE to: ", modes[SelectedIndex]);
			OnSelectionChange(SelectedIndex);
        }
		else
        {
			logger.ERROR(GameLogCategory.INFRA, "Modes array is null or empty");
		}
	}

	public void SetMode(int index)
    {
		// Sets the index without wrapping or range checks, and raises the event even if the index
		// is unchanged.
		SelectedIndex = index;
		output.text = Selected;
		OnSelectionChange(SelectedIndex);
	}
	private void OnSelectionChange(int SelectedIndex)
	{
		if (onSelectionChange != null)
		{
			onSelectionChange.Invoke(SelectedIndex);
		}
	}

    private void InitializeControlButtonTexts()
    {
        controlButtonTexts = new TMP_Text[controlButtons.Length];
        for(int i = 0; i < controlButtonTexts.Length;i++)
        {
            controlButtonTexts[i] = controlButtons[i].GetComponentInChildren<TMP_Text>();
        }
    }

    private void DisableControlButtons()
    {
        SetControlButtons(false);
    }

    private void EnableControlButtons()
    {
        SetControlButtons(true);
	}

    private void SetControlButtons(bool state)
    {
        for (int i = 0; i < controlButtons.Length; i++)
        {
            controlButtons[i].interactable = state;
			controlButtonTexts[i].color = state ? Color.white : disabledColor;
		}
    }
}
