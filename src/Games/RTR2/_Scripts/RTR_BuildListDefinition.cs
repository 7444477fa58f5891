/*
 * Asset that supplies, for the prize type in prizeType, the values RTR_ListOfPicksBuilder draws
 * when building a pick list. GetRandomPicksAmount passes minInteractionsPossibilities to GetRandom
 * and returns the result, which the builder uses as the lower bound for the pickable length.
 * GetRandomAmountOfRemovals does the same with maxRemovalsPossibilities.
 */
using UnityEngine;

namespace Games.RTR2._Scripts
{
    [CreateAssetMenu(menuName = "Games/RTR/RTR_BuildListDefinition", fileName = "RTR_BuildListDefinition")]
    public class RTR_BuildListDefinition : ScriptableObject
    {
        [field: SerializeField]
        public RTR_PickType prizeType { get; private set; }
        [field: SerializeField]
        public int[] minInteractionsPossibilities { get; private set; }
        [SerializeField]
        private int[] maxRemovalsPossibilities;

        public int GetRandomPicksAmount()
        {
            return minInteractionsPossibilities.GetRandom();
        }

        public int GetRandomAmountOfRemovals()
        {
            return maxRemovalsPossibilities.GetRandom();
        }
    }
}
