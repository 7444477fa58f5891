/*
 * Drives the eagle's Animator from game events: it starts in Idle and fires triggers for gold-mode
 * changes, anticipation, expectation and player interaction. When the grid reveal finishes on a
 * non-bonus win, it swaps the character object for one of two win objects by commemoration level,
 * and ExitAnimation swaps back. Animator names are hashed once per instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA 
{
    public class ELNEVIA_MainGameEagleCharacterBehaviour : ELNEVIA_EagleCharacterBehaviourBase
    {
        [SerializeField] private Animator eagleAnimator;

        [Header("Anticipation")]
        [SerializeField] private float anticipationOutDelay = 2;

        /// <summary>
        /// Used as a state for Play in Start and as a trigger name when anticipation or expectation
        /// ends.
        /// </summary>
        private readonly int idleHash = Animator.StringToHash("Idle");
        /// <summary>
        /// Plain names are kept because IsIdleState checks state names, which takes a string.
        /// </summary>
        private const string idleName = "Idle";
        private const string idleBreakerName = "idleBreaker";
        private readonly int interactionHash = Animator.StringToHash("Interaction");
        private readonly int win1Hash = Animator.StringToHash("Win1");
        private readonly int win2Hash = Animator.StringToHash("Win2");

        [SerializeField] public GameObject _BaldEagleWin01;
        [SerializeField] public GameObject _BaldEagleWin02;
        [SerializeField] public GameObject _BaldEagleTransition;
        [SerializeField] public GameObject _BaldEagleCharacter;


        private readonly int anticipationHash = Animator.StringToHash("Anticipation");
        private readonly int expectationHash = Animator.StringToHash("Expectation");
        private readonly int entryHash = Animator.StringToHash("Entry");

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
            // Only the end of column 4 returns to idle, after stopping any pending
            // end-of-expectation coroutines.
            if (columnIndex == 4)
            {
                endExpectationCoroutienHandler.StopAndClearAllCoroutines();
                TriggerAnimation(idleHash);
            }
        }

        /// <summary>
        /// Level 0 shows the first win object and any other level shows the second; bonus rounds
        /// and zero prizes leave the character as it is. The win object stays active until
        /// ExitAnimation.
        /// </summary>
        protected override void OnGridRevealFinishedEvent()
        {
            endExpectationCoroutienHandler.StopAndClearAllCoroutines();
            AbstractGridData data = gameController.currentData;

            if (!data.IsBonus && data.totalPrize > 0)
            {
                int totalPrize = gameController.currentData.totalPrize;
                if (gameController.GetCommemorationLevel(totalPrize) == 0)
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

        /// <summary>
        /// Counts both idle and idle breaker as idle, judged on layer 0 only.
        /// </summary>
        protected override bool IsIdleState()
        {
            AnimatorStateInfo stateInfo = eagleAnimator.GetCurrentAnimatorStateInfo(0);
            return stateInfo.IsName(idleName) || stateInfo.IsName(idleBreakerName);
        }

        protected override void OnInteraction()
        {
            TriggerAnimation(interactionHash);
        }


        /// <summary>
        /// Restores the character and hides both win objects, undoing OnGridRevealFinishedEvent.
        /// </summary>
        public void ExitAnimation()
        {
            _BaldEagleCharacter.SetActive(true);
            _BaldEagleWin01.SetActive(false);
            _BaldEagleWin02.SetActive(false);
        }
    }
}
