/*
 * ScriptableObject asset, created from the Data/References menu, that holds a coordinate pattern
 * relative to (0,0) and the minimum element count for an expectation. Both are exposed read-only.
 */
using NaughtyAttributes;
using UnityEngine;

namespace SlotsGame.SharedResources
{
    [CreateAssetMenu(fileName = "ExpectationDefinition", menuName = "Data/References/Expectation Definition")]
    public class ExpectationDefinition : ScriptableObject
    {
        [SerializeField]
        [Tooltip("Required coords from an expectation from (0,0)")]
        private Vector2Int[] symbolCoords;

        [SerializeField]
        [Tooltip("Minimum number of elements to generate an expectation")]
        private int expectationMin;

        public Vector2Int[] SymbolCoords => symbolCoords;

        public int ExpectationMin => expectationMin;

        /// <summary>
        /// Unity's editor Reset callback sets the defaults: three horizontally adjacent cells
        /// starting at (0,0) and a minimum of 2.
        /// </summary>
        private void Reset()
        {
            symbolCoords = new[]
            {
                new Vector2Int(0, 0),
                new Vector2Int(1, 0),
                new Vector2Int(2, 0)
            };

            expectationMin = 2;

        }
    }
}
