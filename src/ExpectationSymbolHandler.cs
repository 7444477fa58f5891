/*
 * Records the grid coordinates where one symbol type has landed and tests whether a slot extends
 * into a straight run of them. Coordinates are added one at a time and cleared between uses, and
 * IsFormingWinline only reads the list, doing a linear Contains per step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ExpectationSymbolHandler
{
    private SymbolType symbolType;
    public SymbolType SymbolType => symbolType;
    public int SymbolsCount => symbolsOnGridCoord.Count;
    private List<Vector2Int> symbolsOnGridCoord = new List<Vector2Int>();

    public ExpectationSymbolHandler(SymbolType symbolType)
    {
        this.symbolType = symbolType;
    }

    public void AddSymbolCoord(Vector2Int coord)
    {
        symbolsOnGridCoord.Add(coord);
    }

    public void ClearSymbolsCoord()
    {
        symbolsOnGridCoord.Clear();
    }

    /// <summary>
    /// Each direction is walked from the neighbour of gridSlotCoord, not from the slot itself, and
    /// only in one way.
    /// </summary>
    public bool IsFormingWinline(Vector2Int gridSlotCoord, Vector2Int[] directions, Vector2Int bounds, int sequenceNeededToValidate)
    {
        string[] debugDirection = new string[] { "row", "column", "diagonal upwards", "diagonal downwards" };

        int pathLength = 0;
        bool detectedSymbol = false;

        for (int i = 0; i < directions.Length; ++i)
        {
            Vector2Int path = gridSlotCoord + directions[i];
            pathLength = 0;

            while (path.x >= 0 && path.y >= 0 && path.x < bounds.x && path.y < bounds.y)
            {
                detectedSymbol = symbolsOnGridCoord.Contains(path);

                if (!detectedSymbol) break;

                pathLength++;
                path = path + directions[i];
            }

            // A direction passes only if the run reaches the grid edge unbroken and covers at
            // least sequenceNeededToValidate cells; a run stopped by a gap leaves detectedSymbol
            // false.
            if(pathLength < sequenceNeededToValidate)
                detectedSymbol = false;

            if (detectedSymbol)
            {
                Debug.Log($"{symbolType.ToString()}: {debugDirection[i]}");

                return true;
            }
        }

        return false;
    }
}
