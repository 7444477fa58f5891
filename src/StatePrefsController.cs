/*
 * Holds two StatePrefs sets, one for local sample mode and one for server mode, and serves the
 * current paytable's state from whichever set matches the input mode. Both sets are loaded on
 * construction. They are reloaded on a wager change when the state count no longer matches the
 * paytable count.
 */
using System;
using System.Linq;
using _Core._Scripts.Utility;
using UnityEngine;

public class StatePrefsController<T> where T : class, new()
{
    private const string localKey = "_local";
    private const string serverKey = "_server";

    private readonly string localStateSaveKey;
    private readonly string serverStateSaveKey;

    private StatePrefs<T> localModeState;
    private StatePrefs<T> serverModeState;

    /// <summary>
    /// Any mode other than LocalSamples uses the server set.
    /// </summary>
    private StatePrefs<T> currentPrefsState => currentInputMode == InputMode.LocalSamples ? localModeState : serverModeState;
    private InputMode currentInputMode;

    private int denominationsCount => gameController.Paytables.Length;

    public T CurrentState => currentPrefsState.GetState(gameController.CurrentPaytable);

    public event Action<T> OnStateChanged;

    private AbstractGameController gameController;

    public StatePrefsController(AbstractGameController gameController, string prefsSaveName)
    {
        this.gameController = gameController;

        // localKey already starts with an underscore, so a save name "coins" gives "coins__local".
        localStateSaveKey = String.Join("_", new[] { prefsSaveName, localKey });
        serverStateSaveKey = String.Join("_", new[] { prefsSaveName, serverKey });

        currentInputMode = gameController.SelectedInputMode;

        Load();

        gameController.OnWagerChangeEvent += WagerIndexChanged;
    }

    private void WagerIndexChanged(int wager)
    {
        currentInputMode = gameController.SelectedInputMode;

        if (currentPrefsState.StatesCount != denominationsCount)
            Load();

        // Listeners get the state of the paytable that is current after the wager change.
        OnStateChanged?.Invoke(CurrentState);
    }

    public void Save()
    {
        localModeState.Save();
        serverModeState.Save();
    }

    public void Load()
    {
        localModeState = StatePrefs<T>.LoadOrCreate(localStateSaveKey, gameController.fallbackServerData.GetPaytables(true));
        serverModeState = StatePrefs<T>.LoadOrCreate(serverStateSaveKey, gameController.fallbackServerData.GetPaytables(false));
    }
}
