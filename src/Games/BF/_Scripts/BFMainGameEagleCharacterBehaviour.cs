/*
 * Drives the main-game eagle through an Animator: it plays Idle on start and sets triggers in
 * response to the base class's gold-mode, anticipation, expectation and interaction events. When
 * the grid reveal ends with a non-bonus win, it hides the character object and shows one of two
 * win objects, chosen by commemoration level. ExitAnimation, also reached through
 * CleanUpAnimation, shows the character again and hides both win objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFMainGameEagleCharacterBehaviour : BFEagleCharacterBehaviourBase
    {
        [Header("Anticipation")]
        [SerializeField]
        private float anticipationOutDelay = 2f;
        [SerializeField]
        private Animator eagleAnimator;
        /// <summary>
        /// These objects are switched with SetActive rather than through animator states;
        /// ExitAnimation is what switches them back.
        /// </summary>
        public GameObject _BaldEagleWin01;
        public GameObject _BaldEagleWin02;
        public GameObject _BaldEagleTransition;
        public GameObject _BaldEagleCharacter;
        
        

		#region IDLE

        /// <summary>
        /// Hashes are computed once per instance. idleName and idleBreakerName are the state names
        /// that IsIdleState checks, while the hashes drive Play and SetTrigger.
        /// </summary>
        private readonly int idleHash = Animator.StringToHash("Idle");
        private const string idleName = "Idle";
        private const string idleBreakerName = "idleBreaker";
        private readonly int interactionHash = Animator.StringToHash("Interaction");
        #endregion

        #region ANTICIPATION
        private readonly int anticipationHash = Animator.StringToHash("Anticipation");
        #endregion

        #region EXPECTATION
        private readonly int expectationHash = Animator.StringToHash("Expectation");
        #endregion

        readonly int entryHash = Animator.StringToHash("Entry");
        #region LIFETIME

        protected override void Start()
        {
            base.Start();
            PlayAnimation(idleHash);
        }

        /// <summary>
        /// Every gold-mode change end sets the Entry trigger; the goldMode value plays no part.
        /// </summary>
        protected override void GameController_OnGoldModeChangeEndEvent(bool goldMode) {
            TriggerAnimation(entryHash);
        }


        #endregion

        #region ANIMATION CONTROLLER

        protected virtual void PlayAnimation(int animHash) {
            eagleAnimator.Play(animHash);
        }

        protected virtual void TriggerAnimation(int triggerHash) {
            eagleAnimator.SetTrigger(triggerHash);
        }

        #endregion
        #region EVENTS
        protected override void OnAnticipationStartEvent(float duration) {
            TriggerAnimation(anticipationHash);
        }

        protected override void OnAnticipationEndEvent() {
            TriggerAnimation(idleHash);
        }

        protected override void OnExpectationStartEvent(List<int> columns) {
            TriggerAnimation(expectationHash);
        }

        protected override void OnExpectationColumnEndEvent(int columnIndex) {
            // Only the end of column index 4 stops the pending end-expectation coroutines and
            // triggers idle; other columns change nothing.
            if (columnIndex == 4) {
                endExpectationCoroutienHandler.StopAndClearAllCoroutines();
                TriggerAnimation(idleHash);
            }
        }



        protected override void OnGridRevealFinishedEvent()
        {
            // Pending end-expectation work is stopped before the win display is chosen.
            endExpectationCoroutienHandler.StopAndClearAllCoroutines();
            AbstractGridData data = gameController.currentData;
            if (!data.IsBonus && data.totalPrize > 0) {
                int totalPrize = gameController.currentData.totalPrize;
                
                // Level 0 shows the first win object and any other level the second; in both cases
                // the character stays hidden until ExitAnimation.
                if (gameController.GetCommemorationLevel(totalPrize) == 0) {
                    _BaldEagleWin01.SetActive(true);
                    _BaldEagleCharacter.SetActive(false);
                }
                else {
                    _BaldEagleWin02.SetActive(true);
                    _BaldEagleCharacter.SetActive(false);
                }
               
            } else if (data.IsBonus ) {
                int bonusIndex = data.bonusIndex;
                
               
            }

        }

        protected override bool IsIdleState() {
            // Reads layer 0 only, and counts both the Idle and idleBreaker states as idle.
            AnimatorStateInfo info = eagleAnimator.GetCurrentAnimatorStateInfo(0);

            return info.IsName(idleName) || info.IsName(idleBreakerName);
        }

        protected override void OnInteraction() {
            TriggerAnimation(interactionHash);
        }

        public void ExitAnimation()
        {
            _BaldEagleCharacter.SetActive(true);
            _BaldEagleWin01.SetActive(false);
            _BaldEagleWin02.SetActive(false);
        }
        #endregion


    }
}
