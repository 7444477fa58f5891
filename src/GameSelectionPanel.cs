/*
 * Lets the operator switch individual server games on or off. Enabling the panel spawns a
 * GameLabelOnOff tile for each game in the server list and marks a tile on when its tag is in the
 * model's allowed list. Each click flips a tile, updates currentGames and writes the list back to
 * currentGamesAllowed. Disabling the panel destroys the tiles, so the next enable rebuilds them
 * from current data.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSelectionPanel : OperatorPanel
{
    [SerializeField] private Transform grid;
    [SerializeField] private GameLabelOnOff prefab;

    List<GameLabelOnOff> currentInstantiated = new List<GameLabelOnOff>();
    List<string> currentGames = new List<string>();

    public void OnGameButtonClick(GameLabelOnOff target)
    {
        string gameTag = target.GameTitle;

        target.isON = !target.isON;

        // The Contains checks keep the list free of duplicates and ignore removals of absent tags.
        if (target.isON && !currentGames.Contains(gameTag))
        {
            currentGames.Add(gameTag);
        }

        if (!target.isON && currentGames.Contains(gameTag))
        {
            currentGames.Remove(gameTag);
        }

        com.telbeno.cabinet.Cabinet.model.currentGamesAllowed.Value = currentGames;
    }

    void OnEnable()
    {
        List<string> listOfGames = GameTerminal.Instance.serverGameList;
        // With no server games nothing is spawned, and currentGames is not read from the model.
        if (listOfGames == null || listOfGames.Count == 0) { return; }

        foreach (string gameTag in listOfGames)
        {
            GameLabelOnOff tile = Instantiate(prefab, grid);
            tile.GameTitle = gameTag;
            // Each foreach iteration captures its own tile, so every button toggles only its own
            // tile.
            tile.Button.onClick.AddListener(() => { OnGameButtonClick(tile); });
            currentInstantiated.Add(tile);
        }

        currentGames = com.telbeno.cabinet.Cabinet.model.currentGamesAllowed.Value;
        foreach (GameLabelOnOff tile in currentInstantiated)
        {
            if (currentGames.Contains(tile.GameTitle))
            {
                tile.isON = true;
            }
            else
            {
                tile.isON = false;
            }
        }
    }

    private void OnDisable()
    {
        foreach (GameLabelOnOff tile in currentInstantiated)
        {
            Destroy(tile.gameObject);
        }

        // Replaced after destruction, so the next OnEnable does not iterate destroyed tiles.
        currentInstantiated = new List<GameLabelOnOff>();
    }
}
