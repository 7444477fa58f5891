/*
 * Rebuilds the per-game meter list on every Activate. It destroys the old rows and asks the meter
 * API for a map of game names to id lists. It reads each id's wager and orders each game's ids by
 * wager, highest first. It then instantiates one GameContainer row per id, initializing the row
 * before refreshing its meters. Rows are numbered consecutively across all games, starting at 1.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using com.telbeno.common.meters;
using com.telbeno.cabinet;

public class GameSubpanel : OperatorPanel
{
    [SerializeField] private GameObject gameContainerPrefab;
    [SerializeField] private Transform contentHolder;

    Dictionary<string, List<string>> games = new Dictionary<string, List<string>>();

    /// <summary>
    /// The API is read from Cabinet on every access rather than cached.
    /// </summary>
    private IMeterAPI meterApi { get { return Cabinet.ramManager.Meters; } }

    private struct GameWager
    {
        public string gameId;
        public int wager;

        public GameWager(string _gameId, int _wager)
        {
            gameId = _gameId;
            wager = _wager;
        }
    }

    public override void Activate()
    {
        base.Activate();
        UpdateGameMeters();
    }

    void UpdateGameMeters()
    {
        ClearGameMeters();        

        games = meterApi.getGames();

        int index = 1;
        foreach (var gameKeyValuePair in games)
        {
            string gameName = gameKeyValuePair.Key;
            List<string> gameIds = gameKeyValuePair.Value;

            // Sorting applies within one game only; games keep the dictionary's enumeration order.
            // For example, wagers 25, 100 and 50 produce rows in the order 100, 50, 25.
            List<GameWager> sortedGameWagerList = GetGameWagers(gameName, gameIds).OrderByDescending(gw => gw.wager).ToList();

            for (int i = 0; i < sortedGameWagerList.Count; i++)
            {
                var gameWager = sortedGameWagerList[i];

                GameContainer gameContainer = Instantiate(gameContainerPrefab, contentHolder).GetComponent<GameContainer>();
                gameContainer.initialize(gameName, gameWager.gameId, gameWager.wager, index);
                gameContainer.refreshMeters(meterApi);

                // The index carries over between games. If the first game has two ids, they get 1
                // and 2, and the next game starts at 3.
                index++;
            }
        }
    }

    private List<GameWager> GetGameWagers(string gameName, List<string> gameIds)
    {
        List<GameWager> gameWagerList = new List<GameWager>();
        for (int j = 0; j < gameIds.Count; j++)
        {
            string gameId = gameIds[j];
            // The wager is a game meter read with GAME_METER_WAGER and cast to int, one lookup per
            // id.
            gameWagerList.Add(new GameWager(gameId, (int)meterApi.getGameMeter(gameName, gameId, SecureStorageKey.GAME_METER_WAGER)));
        }

        return gameWagerList;
    }

    private void ClearGameMeters()
    {
        games.Clear();
        // DestroyImmediate removes each child at once. Walking from the last child down keeps the
        // remaining indexes valid and leaves no old rows beside the new ones.
        for (int i = contentHolder.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(contentHolder.GetChild(i).gameObject);
        }
    }
}
