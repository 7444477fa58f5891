/*
 * Describes one winning line: the slots it covers, its prize, paytable, line, kind, symbol and
 * direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct WinlineData
{
    public List<int> slotIndexes;
    public int prize;
    public int paytable;
    public int line;
    public string kind;
    public SymbolType symbol;
    public Vector2Int direction;
    public bool IsExpectation
    {
        get
        {
            return PulltabsUtility.IsBonusSymbol(symbol);
        }
    }

    public bool IsScatter
    {
        get
        {
            return kind == "scatter";
        }
    }

    public int ComparisonIndex
    {
        get
        {
            // Diagonals, where both components are ±1, rank 2; vertical lines, with y ±1, rank 1;
            // anything else, such as (1, 0), ranks 0.
            if ((Mathf.Abs(direction.x) == 1 && Mathf.Abs(direction.y) == 1))
            {
                return 2;
            }
            else if (Mathf.Abs(direction.y) == 1)
            {
                return 1;
            }
            return 0;
        }
    }
    public int ComemorationIndex
    {
        get
        {
            // Requires an AbstractGameController singleton instance to exist.
            return Singleton<AbstractGameController>.Instance.GetComemorationIndex(symbol);
        }
    }
}
