/*
 * Drives the main-game eagle's Animator from game events. It plays Idle on Start and sets triggers
 * for anticipation, expectation, interaction and the gold-mode entry. It returns to idle when
 * anticipation ends or when column 4's expectation ends. When the grid reveal finishes with a
 * non-bonus win, it hides the character and shows one of two win objects by commemoration level,
 * and ExitAnimation restores the character and hides both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_MainGameEagleCharacterBehaviour : FG2Slot_EagleCharacterBehaviourBase
    {
        [Header("Anticipation")]
        [SerializeField]
        private float anticipationOutDelay = 2;

        /// <summary>
        /// idleHash is passed both to Play and to SetTrigger, so the controller needs an Idle state
        /// and an Idle trigger parameter.
        /// </summary>
        private readonly int idleHash = Animator.StringToHash("Idle");
        private readonly int interactionHash = Animator.StringToHash("Interaction");
        private readonly int win1Hash = Animator.StringToHash("Win1");
        private readonly int win2Hash = Animator.StringToHash("Win2");

        private readonly int anticipationHash = Animator.StringToHash("Anticipation");
        private readonly int expectationHash = Animator.StringToHash("Expectation");
        private readonly int entryHash = Animator.StringToHash("Entry");

        [SerializeField]
        private Animator eagleAnimator;
        
        /// <summary>
        /// IsIdleState compares these names against layer 0's current state, so idleBreaker also
        /// counts as idle.
        /// </summary>
        const string idleName = "Idle";
        const string idleBreakerName = "idleBreaker";
        
        public GameObject _BaldEagleWin01;
        public GameObject _BaldEagleWin02;
        public GameObject _BaldEagleTransition;
        public GameObject _BaldEagleCharacter;

        protected override void Start()
        {
            base.Start();
            
            PlayAnimation(idleHash);
        }

        protected override void GameController_OnGoldModeChangeEndEvent(bool goldMode)
        {
            TriggerAnimation(entryHash);
        }

        protected virtual void PlayAnimation(int animHash)
        {
            eagleAnimator.Play(animHash);
        }

        protected virtual void TriggerAnimation(int triggerHash)
        {
            eagleAnimator.SetTrigger(triggerHash);
        }

        protected override void OnAnticipationStartEvent(float duration)
        {
            TriggerAnimation(anticipationHash);
        }

        protected override void OnAnticipationEndEvent()
        {
            TriggerAnimation(idleHash);
        }

        protected override void OnExpectationStartEvent(List<int> columns)
        {
            TriggerAnimation(expectationHash);
        }

        protected override void OnExpectationColumnEndEvent(int columnIndex)
        {
            // Only column 4's end returns to idle; earlier columns leave the expectation animation
            // running.
            if (columnIndex == 4)
            {
                endExpectationCoroutienHandler.StopAndClearAllCoroutines();
                TriggerAnimation(idleHash);
            }
        }

        protected override void OnGridRevealFinishedEvent()
        {
            // Pending expectation-end coroutines are stopped before the code decides whether to
            // show a win pose.
            endExpectationCoroutienHandler.StopAndClearAllCoroutines();
            
            var currentData = gameController.currentData;

            if (!currentData.IsBonus && currentData.totalPrize > 0)
            {
                var currentWinAmount = gameController.currentData.totalPrize;
                int commemorationLevel = gameController.GetCommemorationLevel(currentWinAmount);

                // Commemoration level 0 shows the first win object; any other value, negative
                // included, shows the second.
                if (commemorationLevel == 0)
                {
                    _BaldEagleWin01.SetActive(true);
                    _BaldEagleCharacter.SetActive(false);
                }
                else
                {
                    _BaldEagleWin02.SetActive(true);
                    _BaldEagleCharacter.SetActive(false);
                }
            }
        }

        protected override bool IsIdleState()
        {
            var state = eagleAnimator.GetCurrentAnimatorStateInfo(0);
            
            return state.IsName(idleName) || state.IsName(idleBreakerName);
        }

        protected override void OnInteraction()
        {
            TriggerAnimation(interactionHash);
        }

        public void ExitAnimation()
        {
            _BaldEagleCharacter.SetActive(true);
            _BaldEagleWin01.SetActive(false);
            _BaldEagleWin02.SetActive(false);
        }
    }

}
