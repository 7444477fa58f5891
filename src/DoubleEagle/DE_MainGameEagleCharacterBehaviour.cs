using System.Collections.Generic;
using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Drives the main-game eagle's Animator from the base grid's anticipation, expectation and
    /// reveal events, and swaps in a win animation object after a paying non-bonus reveal.
    /// </summary>
    public class DE_MainGameEagleCharacterBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The Animator needs both a state and a trigger named "Idle".
        /// </summary>
        private readonly int idleHash = Animator.StringToHash("Idle");
        private readonly int anticipationHash = Animator.StringToHash("Anticipation");
        private readonly int expectationHash = Animator.StringToHash("Expectation");

        [SerializeField] private Animator eagleAnimator;

        public GameObject _BaldEagleWin01;
        public GameObject _BaldEagleWin02;
        public GameObject _BaldEagleCharacter;

        private DE_GameController gameController;

        protected virtual void Start()
        {
            gameController = Singleton<AbstractGameController>.InstanceAs<DE_GameController>();
            DE_Grid grid = gameController.GetGrid<DE_Grid>();

            grid.OnRevealFinishedEvent += OnGridRevealFinishedEvent;
            grid.OnExpectationStartEvent += OnExpectationStartEvent;
            grid.OnColumnExpectationEndEvent += OnExpectationColumnEndEvent;
            grid.OnAnticipationStartEvent += duration => eagleAnimator.SetTrigger(anticipationHash);
            grid.OnAnticipationEndEvent += () => eagleAnimator.SetTrigger(idleHash);

            eagleAnimator.Play(idleHash);
        }

        private void OnExpectationStartEvent(List<int> columns)
        {
            eagleAnimator.SetTrigger(expectationHash);
        }

        /// <summary>
        /// Only the last column (index 4) ends the expectation.
        /// </summary>
        private void OnExpectationColumnEndEvent(int columnIndex)
        {
            if (columnIndex == 4)
            {
                eagleAnimator.SetTrigger(idleHash);
            }
        }

        /// <summary>
        /// A paying non-bonus result hides the character and shows Win01 for commemoration level
        /// 0, Win02 above it. ExitAnimation, called from the win animation's end, restores it.
        /// </summary>
        private void OnGridRevealFinishedEvent()
        {
            AbstractGridData currentData = gameController.currentData;
            if (currentData.IsBonus || currentData.totalPrize <= 0)
            {
                return;
            }

            int commemorationLevel = gameController.GetCommemorationLevel(currentData.totalPrize);
            (commemorationLevel == 0 ? _BaldEagleWin01 : _BaldEagleWin02).SetActive(true);
            _BaldEagleCharacter.SetActive(false);
        }

        /// <summary>
        /// Restores the character and hides both win objects.
        /// </summary>
        public void ExitAnimation()
        {
            _BaldEagleCharacter.SetActive(true);
            _BaldEagleWin01.SetActive(false);
            _BaldEagleWin02.SetActive(false);
        }
    }
}
