/*
 * Builds the ordered list of pick types for one bonus round. BuildListOfPicks finds the definition
 * for the prize type and draws a lower bound and a removal count from it. It then joins two parts:
 * a pickable section that ends on the third prize, and a shuffled tail of leftover types. All
 * helpers share pickTypeToAmountMap, which holds how many of each type can still be placed.
 * SetupPossiblePicks fills it, insertions use it up, SetupNonPossiblePicks tops it up, and it is
 * cleared at the end, so the steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    [CreateAssetMenu(menuName = "Games/RTR/ListOfPicksBuilder", fileName = "ListOfPicksBuilder")]
    public class RTR_ListOfPicksBuilder : ScriptableObject
    {
        /// <summary>
        /// Removal count drawn from the chosen definition for the current build; BuildPickablePicks
        /// puts this many Remover entries into the pickable section.
        /// </summary>
        public int MaxRemovals { get; private set; }

        /// <summary>
        /// Exclusive upper bound for interactionsAmount, because the int overload of
        /// UnityEngine.Random.Range never returns its max, so a pickable section holds at most 12
        /// entries.
        /// </summary>
        private int maxPicks = 13;
        
        private int minPicks;

        /// <summary>
        /// Length of the pickable section, which counts the three prizes and the removers as well
        /// as the other types.
        /// </summary>
        public int interactionsAmount { get; private set; }
        
        public RTR_PickType PrizePick { get; private set; }
        
        
        /// <summary>
        /// Remaining placement budget per type, kept between helper calls; a key is removed when
        /// its count reaches zero, so SelectRandomPick can only return types that are still
        /// available.
        /// </summary>
        private Dictionary<RTR_PickType, int> pickTypeToAmountMap = new Dictionary<RTR_PickType, int>();

        private RTR_BuildListDefinition chosenDefinition;
        
        [SerializeField]
        private RTR_BuildListDefinition[] buildListDefinitions;

        public List<RTR_PickType> BuildListOfPicks(RTR_PickType prizeType)
        {
            
            PrizePick = prizeType;
            // ChoseDefinition returns null when no definition's prizeType matches, and the next
            // lines use the result directly.
            chosenDefinition = ChoseDefinition(PrizePick);

            minPicks = chosenDefinition.GetRandomPicksAmount();
            MaxRemovals = chosenDefinition.GetRandomAmountOfRemovals();
            // For example, minPicks 8 gives a value from 8 to 12.
            interactionsAmount = UnityEngine.Random.Range(minPicks, maxPicks);

            var listOfPicks = new List<RTR_PickType>();
            
            // Must run before BuildNonPickablePicks, which builds the tail from the counts this
            // call leaves in the map.
            var pickablePicks = BuildPickablePicks(interactionsAmount);
            listOfPicks.AddRange(pickablePicks);
            
            var nonPickablePicks = BuildNonPickablePicks();
            listOfPicks.AddRange(nonPickablePicks);

            return listOfPicks;
        }

        /// <summary>
        /// Returns picksAmount entries: two prizes and MaxRemovals removers shuffled together, then
        /// random non-prize types inserted at random positions, and the third prize appended last.
        /// The two guaranteed prizes go through AddToPickList, which uses up the prize's budget of
        /// 2 and removes its key, so SelectRandomPick can never return the prize.
        /// </summary>
        private List<RTR_PickType> BuildPickablePicks(int picksAmount)
        {
            SetupPossiblePicks();
            var finalList = new List<RTR_PickType>();

            var maxRemovals = MaxRemovals;
            int removalsAmount = 0;
            bool hasMiniRemoval = false;
            bool hasMinorRemoval = false;

            int addedPicksAmount = 0;
            // Counts every entry placed in the section, not only prizes; it starts at 2 plus the
            // number of removers.
            int addedPrizesAmount = 0;

            int iterations = 0;
            // Both markers start at -1 and are only incremented inside branches that require them
            // not to be -1, so only the final branch below matches and each loop pass adds one to
            // addedPrizesAmount.
            int firstInsert = -1;
            int lastInsert = -1;
            
            // Add guaranteed first 2 prizes
            for (int i = 0; i < 2; i++)
            {
                AddToPickList(PrizePick, finalList);
                addedPrizesAmount++;
            }

            // Add removals before everything
            for (int i = 0; i < maxRemovals; i++)
            {
                // The first remover marks Mini as removed and the second marks Minor, the same
                // order in which RTR_SIR_PicksController.Remove chooses its target.
                if (!hasMiniRemoval)
                {
                    hasMiniRemoval = true;
                }
                else
                {
                    hasMinorRemoval = true;
                }

                removalsAmount++;
                finalList.Add(RTR_PickType.Remover);
                addedPrizesAmount++;
            }
            
            RandomizeList(finalList);

            // Stops one short so that the appended final prize makes the length exact: with
            // picksAmount 8 and one remover the count starts at 3, four inserted types bring it to
            // 7, and the prize makes 8.
            while (addedPrizesAmount < picksAmount - 1)
            {
                iterations++;

                // More than 50 passes or more than 13 entries throws instead of looping on.
                if (iterations > 50)
                {
                    throw new Exception("Too many loop");
                }

                if (finalList.Count > 13)
                {
                    throw new Exception("Probably an infinity loop");
                }

                RTR_PickType randomPick = SelectRandomPick();
                var selectedInsert = InsertToPickList(randomPick, finalList);
                bool IsRemovedPickAfterRemoval(RTR_PickType currentPick)
                {
                    return (currentPick == RTR_PickType.Mini && hasMiniRemoval) ||
                           (currentPick == RTR_PickType.Minor && hasMinorRemoval);
                }

                if (selectedInsert > lastInsert && lastInsert != -1)
                {
                    if (!IsRemovedPickAfterRemoval(randomPick))
                    {
                        addedPrizesAmount++;
                    }
                }
                else if (selectedInsert > firstInsert && selectedInsert <= lastInsert)
                {
                    lastInsert++;
                    if (!IsRemovedPickAfterRemoval(randomPick))
                    {
                        addedPrizesAmount++;
                    }
                }
                else if (selectedInsert < firstInsert)
                {
                    firstInsert++;
                    if (lastInsert != -1) lastInsert++;
                    addedPrizesAmount++;
                }
                else if (firstInsert == -1)
                {
                    addedPrizesAmount++;
                }
            }
            
            // Add remaining removals after finishing everything
            var remainingRemovals = 2 - removalsAmount;
            // Removers not placed in the pickable section (two minus those placed) go into the
            // map, so they appear in the non-pickable tail; when more than two were placed,
            // nothing is added.
            if (remainingRemovals > 0)
            {
                pickTypeToAmountMap.Add(RTR_PickType.Remover, remainingRemovals);
            }

            // Because the third prize is always last, revealing it ends the pickable section.
            finalList.Add(PrizePick);
            return finalList;
        }

        /// <summary>
        /// Gives every type except Remover a budget of 2, leaving any count already present
        /// unchanged; this includes PrizePick, whose 2 are then consumed by the two guaranteed
        /// prizes.
        /// </summary>
        public void SetupPossiblePicks()
        {
            var values = Enum.GetValues(typeof(RTR_PickType)).Cast<RTR_PickType>().ToArray();
            foreach (var value in values)
            {
                if (value == RTR_PickType.Remover)
                    continue;

                if(!pickTypeToAmountMap.ContainsKey(value))
                {
                    pickTypeToAmountMap.Add(value, 2);
                }
            }
        }

        private RTR_PickType SelectRandomPick()
        {
            // The int overload excludes the upper bound, so the index runs from 0 to Count - 1 and
            // every remaining key can be chosen.
            var randomIndex = UnityEngine.Random.Range(0, pickTypeToAmountMap.Count);
            return pickTypeToAmountMap.ElementAt(randomIndex).Key;
        }

        private void AddToPickList(RTR_PickType pick, List<RTR_PickType> list)
        {
            list.Add(pick);
            pickTypeToAmountMap[pick]--;
            if (pickTypeToAmountMap[pick] == 0)
            {
                pickTypeToAmountMap.Remove(pick);
            }
        }

        /// <summary>
        /// The index runs from 0 to list.Count inclusive, so the pick can also land at the end; the
        /// index is returned for the marker checks in the caller.
        /// </summary>
        private int InsertToPickList(RTR_PickType pick, List<RTR_PickType> list)
        {
            var index = UnityEngine.Random.Range(0, list.Count+1);
            list.Insert(index, pick);
            pickTypeToAmountMap[pick]--;
            if (pickTypeToAmountMap[pick] == 0)
            {
                pickTypeToAmountMap.Remove(pick);
            }

            return index;
        }

        /// <summary>
        /// Expands each remaining type into that many entries, clears the map for the next build,
        /// and shuffles the result. For example, Mini with 1 left after the pickable section
        /// becomes 2 after SetupNonPossiblePicks, so two Mini entries appear here.
        /// </summary>
        private List<RTR_PickType> BuildNonPickablePicks()
        {
            SetupNonPossiblePicks();

            var finalList = new List<RTR_PickType>();
            foreach (var type in pickTypeToAmountMap)
            {
                for (int i = 0; i < pickTypeToAmountMap[type.Key]; i++)
                {
                    finalList.Add(type.Key);
                }
            }
            
            pickTypeToAmountMap.Clear();
            RandomizeList(finalList);

            return finalList;
        }

        /// <summary>
        /// Adds one of every type except Remover and PrizePick, so the tail never contains the
        /// prize and every other non-Remover type appears at least once.
        /// </summary>
        public void SetupNonPossiblePicks()
        {
            var values = Enum.GetValues(typeof(RTR_PickType)).Cast<RTR_PickType>().ToArray();
            foreach (var value in values)
            {
                if (value == RTR_PickType.Remover || value == PrizePick)
                    continue;
                
                if(pickTypeToAmountMap.ContainsKey(value))
                {
                    pickTypeToAmountMap[value]+= 1;
                }
                else
                {
                    pickTypeToAmountMap.Add(value, 1);
                }
            }
        }
        
        /// <summary>
        /// Returns the first definition whose prizeType matches, or null when none does.
        /// </summary>
        private RTR_BuildListDefinition ChoseDefinition(RTR_PickType prizePick)
        {
            for (int i = 0; i < buildListDefinitions.Length; i++)
            {
                if (buildListDefinitions[i].prizeType == prizePick)
                {
                    return buildListDefinitions[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// In-place Fisher–Yates shuffle: Range(0, i + 1) yields 0 to i, so an element may stay
        /// where it is; lists with 0 or 1 entries are left unchanged.
        /// </summary>
        public void RandomizeList(List<RTR_PickType> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int randomIndex = UnityEngine.Random.Range(0, i + 1);

                (list[i], list[randomIndex]) = (list[randomIndex], list[i]);
            }
        }
    }
}
