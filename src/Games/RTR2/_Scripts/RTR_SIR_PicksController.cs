/*
 * Owns the pick sequence of the bonus and its state machine. On setup it maps each possible prize
 * amount (multiplier times wager) to a pick type. On bonus start it resolves the awarded prize to
 * its type and asks RTR_ListOfPicksBuilder for the pick list. currentPick reads picks[0]:
 * CheckRemainingPicksThenProceed removes it and ends the bonus after the third prize, and Remove
 * deletes Mini or Minor entries further down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_SIR_PicksController : MonoBehaviour
    {
        [SerializeField]
        private MG_DiamondsForeverController bonusController;

        private int prizesPicked = 0;

        [SerializeField]
        private int[] possiblePrizesMultiplier;
        /// <summary>
        /// Keys are prize amounts, so two types whose multiplier times wager are equal cannot both
        /// be added; Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<int, RTR_PickType> prizesToPickTypesMap { get; private set; } = new Dictionary<int, RTR_PickType>();

        [SerializeField]
        private List<RTR_PickType> picks = new List<RTR_PickType>();
        private readonly int maxPrizesPicked = 3;

        [SerializeField]
        private RTR_PickType prizePick;

        /// <summary>
        /// Throws ArgumentOutOfRangeException when picks is empty.
        /// </summary>
        public RTR_PickType currentPick => picks[0];
        public bool IsCurrentPickEqualsPrize => currentPick == prizePick;

        /// <summary>
        /// Becomes -1 once no prize remains, which is what stops the skip loop in
        /// RTR_SIR_CoinManager.
        /// </summary>
        public int lastPrizePickIndex => picks.LastIndexOf(prizePick);
        /// <summary>
        /// The first Remove targets Mini and every later one targets Minor; BonusController_OnSetup
        /// resets it.
        /// </summary>
        private bool isFirstRemover = true;
        private RTR_SIR_State state = RTR_SIR_State.Intro;

        public event Action<RTR_SIR_State> OnChangeState;

        [SerializeField]
        private RTR_ListOfPicksBuilder rtrListOfPicksBuilder;

        #region Unity Callbacks

        private void Start()
        {
            // OnSetup must fire before OnBonusStartedEvent, because the prize lookup uses the map
            // that setup builds.
            bonusController.OnSetup += BonusController_OnSetup;
            bonusController.OnBonusStartedEvent += BonusController_OnBonusStartedEvent;
            bonusController.OnTransitionInEndEvent += ToNextState;
        }

        #endregion 

        private void BonusController_OnBonusStartedEvent()
        {
            int jackpotPrize = bonusController.prize;


            // For example, wager 5 and multiplier 100 give key 500, so a prize of 500 selects the
            // type at that multiplier's index.
            if (prizesToPickTypesMap.ContainsKey(jackpotPrize))
            {
                prizePick = prizesToPickTypesMap[jackpotPrize];
            }
            else
            {
                Debug.LogError($"Jackpot not found: {jackpotPrize}. Sample Jackpot {RTR_PickType.Gusher} used instead");
                prizePick = RTR_PickType.Gusher;
            }

            picks = rtrListOfPicksBuilder.BuildListOfPicks(prizePick);

            
            
            state = RTR_SIR_State.Intro;
        }

        private void BonusController_OnSetup()
        {
            prizesPicked = 0;
            isFirstRemover = true;
            
            prizesToPickTypesMap.Clear();

            for (int i = 0; i < possiblePrizesMultiplier.Length; i++)
            {
                // Index i is cast to the enum value, so possiblePrizesMultiplier follows enum
                // order and the Remover slot is skipped.
                if (i == (int)RTR_PickType.Remover) continue;
                prizesToPickTypesMap.Add(possiblePrizesMultiplier[i] * Singleton<AbstractGameController>.Instance.CurrentWager, (RTR_PickType)i);
            }
        }

        /// <summary>
        /// Collects up to three indexes of the target type in ascending order, then deletes them
        /// back to front so the earlier indexes stay valid. For example, [Remover, Mini, Gusher,
        /// Mini] deletes index 3 then index 1 and returns [1, 3] with Mini.
        /// </summary>
        public (List<int> indexes, RTR_PickType picksType) Remove()
        {
            List<int> indexesToRemove = new List<int>();
            RTR_PickType typeToRemove = RTR_PickType.Mini;
            if (!isFirstRemover)
            {
                typeToRemove = RTR_PickType.Minor;
            }
            for (int i = 0; i < picks.Count; i++)
            {
                if(picks[i] == typeToRemove)
                {
                    indexesToRemove.Add(i);
                    if (indexesToRemove.Count == 3)
                    {
                        break;
                    }
                }
            }
            for (int i = indexesToRemove.Count - 1; i >= 0; i--)
            {
                picks.RemoveAt(indexesToRemove[i]);
            }
            isFirstRemover = false;
            return (indexesToRemove, typeToRemove);
        }

        /// <summary>
        /// Intro goes to WaitingPick and WaitingPick to PickAnimation. PickAnimation removes the
        /// current pick and moves to WaitingPick or Ending, and Ending returns to Intro. Listeners
        /// receive the resulting state.
        /// </summary>
        public void ToNextState()
        {
            switch (state)
            {
                case RTR_SIR_State.Intro:
                    state = RTR_SIR_State.WaitingPick;
                    break;
                case RTR_SIR_State.WaitingPick:
                    state = RTR_SIR_State.PickAnimation;
                    break;
                case RTR_SIR_State.PickAnimation:
                    CheckRemainingPicksThenProceed();
                    break;
                case RTR_SIR_State.Ending:
                    state = RTR_SIR_State.Intro;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            OnChangeState?.Invoke(state);
        }
        /// <summary>
        /// Counts the prize before removing it, so the third prize moves to Ending and calls
        /// bonusController.EndBonus; otherwise the state goes back to WaitingPick. This method does
        /// not raise OnChangeState itself.
        /// </summary>
        public void CheckRemainingPicksThenProceed()
        {
            if (currentPick == prizePick)
            {
                prizesPicked++;
            }
            picks.RemoveAt(0);

            if (prizesPicked >= maxPrizesPicked)
            {
                EndBonus();
            }
            else
            {
                state = RTR_SIR_State.WaitingPick;
            }
        }

        private void EndBonus()
        {
            state = RTR_SIR_State.Ending;
            bonusController.EndBonus();
        }
    }
}
