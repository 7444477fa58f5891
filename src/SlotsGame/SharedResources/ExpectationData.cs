/*
 * Describes one expectation on a grid: its ordered slot indexes, a raw index set, the symbol and a
 * scatter flag. Indexes are flat grid positions that PulltabsUtility converts to and from
 * coordinates using the given bounds. GetLastIndex and OrderByDirection use a reveal direction to
 * pick or reorder slots. ContainsCoords checks only against rawSlotIndexes, never against
 * slotIndexes.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using System.Text.Json;
using com.telbeno.cabinet.network;
using SlotsGame.Utility;

namespace SlotsGame.SharedResources
{
    [Serializable]
    public class ExpectationData
    {
        public bool valid;

        public int[] slotIndexes;
        public int[] rawSlotIndexes;
        public SymbolType symbol;
        public bool scatterExpectation;

        /// <summary>
        /// Checks for the last index, if no indexes are present will return -1;
        /// </summary>
        public int LastIndex
        {
            get
            {
                if (slotIndexes.Length == 0)
                {
                    return -1;
                }
                // Returns the final element in the current order, and OrderByDirection can rewrite
                // that order.
                return slotIndexes[slotIndexes.Length - 1];
            }
        }

        public int GetLastIndex(Vector2Int revealDirection, Vector2Int bounds)
        {
            if (slotIndexes.Length == 0)
            {
                return -1;
            }
            var lastSlotCoords = new Vector2Int();
            // Picks the target corner. x is the far column when revealing rightwards, otherwise
            // column 0, and y is row 0 when y is positive, otherwise the last row. For example,
            // direction (1,1) with bounds (5,3) gives (4,0).
            lastSlotCoords.x = revealDirection.x > 0? bounds.x - 1 : 0;
            lastSlotCoords.y = revealDirection.y > 0? 0 : bounds.y - 1;

            // Returns the slot nearest that corner by Euclidean distance; since OrderBy is stable,
            // ties keep the earlier slot.
            return slotIndexes.OrderBy(i => Vector2Int.Distance(PulltabsUtility.GetCoordsInGrid(i, bounds), lastSlotCoords)).First();
        }

        public void OrderByDirection(Vector2Int direction, Vector2Int bounds)
        {
            var coords = new Vector2Int[slotIndexes.Length];
            for (int i = 0; i < slotIndexes.Length; i++)
            {
                coords[i] = PulltabsUtility.GetCoordsInGrid(slotIndexes[i], bounds);
            }

            // Sorts by x times direction.x, then by y times -direction.y. A negative component
            // reverses that axis and a zero component ignores it. For example, direction (1,1)
            // gives ascending x, then descending y.
            coords = coords.OrderBy(c => c.x * direction.x).ThenBy(c => c.y * direction.y * -1).ToArray();
            // Writes back into the same array in place, so any holder of slotIndexes sees the new
            // order.
            for (int i = 0; i < slotIndexes.Length; i++)
            {
                slotIndexes[i] = PulltabsUtility.GetIndexInGrid(coords[i], bounds);
            }
        }

        /// <summary>
        /// Tells if all the coordinates in "slotIndexes" are contained on the rawSlotIndexes
        /// </summary>
        /// <returns></returns>
        public bool ContainsCoords(List<int> slotIndexes)
        {
            // The parameter shadows the slotIndexes field. Each requested index is found by a
            // linear scan of rawSlotIndexes, and an empty list returns true.
            bool contains(int slotIndex)
            {
                for (int i = 0; i < rawSlotIndexes.Length; i++)
                {
                    if (rawSlotIndexes[i] == slotIndex)
                    {
                        return true;
                    }
                }
                return false;
            }

            for (int i = 0; i < slotIndexes.Count; i++)
            {
                if (!contains(slotIndexes[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
