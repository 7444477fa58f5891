/*
 * Holds a persistent on-screen credit balance and the game definitions for the active game,
 * choosing server or local definitions by input mode. Game data comes from the current
 * AbstractGameController. A server answer is applied by the two-argument UpdateActiveGameData,
 * while UpdateLocalGameDefinitions loads definitions from Resources. ActiveGameDefinition then
 * picks the definition whose wager matches the controller's current wager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.network;
using com.telbeno.common.log;
using com.telbeno.common.utils;
using Newtonsoft.Json;
using UnityEngine;
using SlotsGame.SharedResources;

public class PulltabsPlayer : MonoBehaviour
{
    private static readonly ILog logger = LoggerFactory.getLogger(typeof(PulltabsPlayer));
    private static PulltabsPlayer instance;

    /// <summary>
    /// Reuses a scene instance if one exists; otherwise it builds a new one with a zero balance
    /// that survives scene loads.
    /// </summary>
    public static PulltabsPlayer Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<PulltabsPlayer>() ?? CreateInstance();

            return instance;
        }
    }

    public GameServerData ActiveGameData =>
        Singleton<AbstractGameController>.Instance == null ?
        null :
        Singleton<AbstractGameController>.Instance.fallbackServerData;

    /// <summary>
    /// Needs ActiveGameData to be non-null.
    /// </summary>
    public string ActiveGameName => ActiveGameData.GameName;

    /// <summary>
    /// True only when the terminal has cabinet integration on and the active game data exists with
    /// its server enabled.
    /// </summary>
    public bool CabinetIntegration =>
        GameTerminal.Instance.cabinetIntegration &&
        ActiveGameData != null &&
        ActiveGameData.ServerEnabled;

    private static PulltabsPlayer CreateInstance()
    {
        var rootGameObject = new GameObject("PulltabsPlayer");
        var player = rootGameObject.AddComponent<PulltabsPlayer>();
        player.SetCashAmount(0);

        DontDestroyOnLoad(rootGameObject);

        return player;
    }

    public int CashAmount { get; private set; }

    public event Action OnCashUpdated;
    public Action<Guid> onGameUpdateSuccess;

    private JsonSerializerSettings serializeSettings;

    private void Awake()
    {
        serializeSettings = new JsonSerializerSettings
        {
            MaxDepth = 20,
            NullValueHandling = NullValueHandling.Ignore
        };
    }

    public void SetCashAmount(int value)
    {
        CashAmount = value;
        logger.DEBUG(LogCategory.MONETARY, "SCREEN CREDITS " + MoneyUtils.centsToDollarString(value));

        OnCashUpdated?.Invoke();
    }

    public void AddCashAmount(int value)
    {
        CashAmount = CashAmount + value;

        // The shared one-slot array is reused for the log arguments; the message holds the amount
        // added, not the new total.
        logSingleArg[0] = "SCREEN CREDITS " + MoneyUtils.centsToDollarString(value);
        logger.DEBUG(LogCategory.MONETARY, logSingleArg);

        OnCashUpdated?.Invoke();
    }

    public Guid UpdateActiveGameData()
    {
        return GameTerminal.Instance.RequestGameInformation(ActiveGameName);
    }

    public void UpdateLocalGameDefinitions()
    {
        List<GameDefinition> definitions = new List<GameDefinition>();

        // One definition is loaded per paytable, from a text asset named by its form id under
        // _LocalStorage/GameDefinitions.
        foreach (var paytableValue in ActiveGameData.GetPaytables(true))
        {
            string formId = paytableValue.FormId;
            var def = JsonUtils.fromJson2<GameDefinition>(
                Resources.Load<TextAsset>("_LocalStorage/GameDefinitions/" + formId)
                    .text);
            definitions.Add(def);
        }

        localGameDefinitions = definitions.ToArray();

        logger.PLAYER_INFO(GameLogCategory.DEFINITIONS, "Local GameDefinitions updated for " + ActiveGameName);
    }

    private GameDefinition[] GameDefinitions
    {
        get
        {
            if(Singleton<AbstractGameController>.Instance.SelectedInputMode == InputMode.Server)
                return serverGameDefinitions;
            else
                return localGameDefinitions;
        }
    }

    /// <summary>
    /// Null when the selected definitions array is null or when no definition has the current
    /// wager.
    /// </summary>
    public GameDefinition ActiveGameDefinition =>
        GameDefinitions?
            .FirstOrDefault(g => g.wager == Singleton<AbstractGameController>.Instance.CurrentWager);

    private GameDefinition[] serverGameDefinitions;
    private GameDefinition[] localGameDefinitions;

    public void UpdateActiveGameData(GameInformationAnswer gameAnswer, Guid guid)
    {
        // An answer with no games is ignored. With a controller loaded, only definitions titled
        // with the active game name are kept as server definitions and pushed into ActiveGameData
        // before onGameUpdateSuccess is raised with guid.
        if (gameAnswer.games?.Length > 0)
        {
            if (ActiveGameData != null)
            {
                var definitions = gameAnswer.games.Where(g => g.title == ActiveGameName).ToArray();
                serverGameDefinitions = definitions;

                ActiveGameData.UpdateValues(definitions);
                onGameUpdateSuccess?.Invoke(guid);

                logger.PLAYER_DEBUG(GameLogCategory.DEFINITIONS, "Active Game Data updated!");
            }
            else
            {
                logger.PLAYER_WARNING(GameLogCategory.DEFINITIONS, "Game Controller not loaded, ignoring gameinfo response");
            }
        }
    }

    private object[] logSingleArg = new object[1];
}
