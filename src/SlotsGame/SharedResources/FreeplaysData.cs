using System;
using UnityEngine;
using SlotsGame.Utility;

namespace SlotsGame.SharedResources
{
    /// <summary>
    /// Parallel arrays: resetValues, bounds and multipliers are read with the same index as plays,
    /// so each must be at least as long as plays.
    /// </summary>
    [Serializable]
    public class FreeplaysData
    {
        public int initialPlays;
        public int[] resetValues;
        public Vector2Int[] bounds;
        public int[] multipliers;
        public AbstractGridData[] plays;

        /// <summary>
        /// Used as the clamping limit in the bounds checks below.
        /// </summary>
        public int PlaysCount => plays.Length;
    }

    public static class FreeplaysDataExtensionMethods
    {
        /// <summary>
        /// The grid is null when the stored play is not a T.
        /// </summary>
        public static (int resetValue, Vector2Int bounds, int multiplier, T grid) GetPlayData<T>(this FreeplaysData freeplaysData, int index) where T : AbstractGridData
        {
            return (freeplaysData.resetValues[index], freeplaysData.bounds[index], freeplaysData.multipliers[index], freeplaysData.plays[index] as T);
        }

        /// <summary>
        /// Used to check if the bounds have changed from one index to another, will always test between two playIndex{A and B} for this
        /// </summary>
        public static bool HasBoundsChanged(this FreeplaysData freeplaysData, int playIndexA, int playIndexB, out Vector2Int changedAmount)
        {
            // Out-of-range indexes are clamped to the first or last play instead of throwing.
            playIndexA = Mathf.Clamp(playIndexA, 0, freeplaysData.PlaysCount - 1);
            playIndexB = Mathf.Clamp(playIndexB, 0, freeplaysData.PlaysCount - 1);

            var boundsA = freeplaysData.GetPlayData<AbstractGridData>(playIndexA).bounds;
            var boundsB = freeplaysData.GetPlayData<AbstractGridData>(playIndexB).bounds;

            if (boundsA.x == boundsB.x && boundsA.y == boundsB.y)
            {
                changedAmount = Vector2Int.zero;
                return false;
            }
            else
            {
                // The change is A minus B. For example, A (5,3) and B (5,4) give (0,-1).
                changedAmount = boundsA - boundsB;
                return true;
            }
        }

        /// <summary>
        /// Used to check if the bounds' height changed from one index to another, will always test between two playIndex{A and B} for this
        /// </summary>
        public static bool HasBoundsYChanged(this FreeplaysData freeplaysData, int playIndexA, int playIndexB, out int changedAmount)
        {
            // Only one axis of the full difference is reported. The other axis is ignored here.
            freeplaysData.HasBoundsChanged(playIndexA, playIndexB, out var boundsChange);

            changedAmount = boundsChange.y;
            return boundsChange.y != 0;
        }

        /// <summary>
        /// Used to check if the bounds' width changed from one index to another, will always test between two playIndex{A and B} for this
        /// </summary>
        public static bool HasBoundsXChanged(this FreeplaysData freeplaysData, int playIndexA, int playIndexB, out int changedAmount)
        {
            freeplaysData.HasBoundsChanged(playIndexA, playIndexB, out var boundsChange);

            changedAmount = boundsChange.x;
            return boundsChange.x != 0;
        }
    }
}
