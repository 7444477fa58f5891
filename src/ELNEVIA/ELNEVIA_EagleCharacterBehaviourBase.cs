/*
 * Base for a character that reacts to grid events and to taps on an optional interaction button.
 * Start subscribes the grid's reveal, expectation and anticipation events to empty virtual
 * handlers that subclasses override. A tap runs OnInteraction only while the subclass reports an
 * idle state and no cooldown is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using _Core._Scripts.Utility;

namespace ELNEVIA
{
    public abstract class ELNEVIA_EagleCharacterBehaviourBase : MonoBehaviour
    {
        [Header("Interaction")]
        [SerializeField]
        private GenericButton
            interactionButton;

        /// <summary>
        /// Seconds after an interaction during which further taps are ignored.
        /// </summary>
        [SerializeField]
        private float
            interactionCoolDown = 5f;

        protected Coroutine
            animationCoroutine;

        protected CoroutineHandler
            coroutineHandler;
        protected FG2GameController gameController;
        protected CoroutineHandler endExpectationCoroutienHandler;

        /// <summary>
        /// True from the start of an interaction until its cooldown ends.
        /// </summary>
        bool isInteracting;

        protected abstract bool IsIdleState();
        /// <summary>
        /// Needs the controller's ELNEVIA_Grid to exist by Start time. Subclasses that override
        /// this must call it, or no grid events arrive.
        /// </summary>
        protected virtual void Start()
        {
            endExpectationCoroutienHandler = new CoroutineHandler(this);
            coroutineHandler = new CoroutineHandler(this);

            gameController = Singleton<AbstractGameController>.InstanceAs<FG2GameController>();
            var grid = gameController.GetGrid<ELNEVIA_Grid>();
            grid.OnRevealFinishedEvent += OnGridRevealFinishedEvent;
            grid.OnExpectationStartEvent += OnExpectationStartEvent;
            grid.OnColumnExpectationEndEvent += OnExpectationColumnEndEvent;
            grid.OnAnticipationStartEvent += OnAnticipationStartEvent;
            grid.OnAnticipationEndEvent += OnAnticipationEndEvent;

            if (interactionButton != null)
            {
                interactionButton.onClick.AddListener(Interact);
            }
        }

        protected virtual void GameController_OnGoldModeChangeEndEvent(bool goldMode)
        {
        }

        protected virtual void OnAnticipationEndEvent()
        {
        }

        protected virtual void OnAnticipationStartEvent(float duration)
        {
        }

        protected virtual void OnExpectationColumnEndEvent(int columnIndex)
        {
        }

        protected virtual void OnExpectationStartEvent(List<int> columns)
        {
        }

        protected virtual void OnGridRevealFinishedEvent()
        {
        }

        #region Interactions
        /// <summary>
        /// With a cooldown of 5, a tap at 0s runs OnInteraction, a tap at 3s is ignored, and a tap
        /// at 6s in the idle state runs it again.
        /// </summary>
        void Interact()
        {
            if (!IsIdleState() || isInteracting)
            {
                return;
            }

            StartCoroutine(IE_InteractionRoutine());
        }

        /// <summary>
        /// The cooldown starts only after OnInteraction returns, so anything OnInteraction starts
        /// runs alongside the cooldown.
        /// </summary>
        IEnumerator IE_InteractionRoutine()
        {
            isInteracting = true;
            OnInteraction();
            yield return WaitForSecondsCustom.Get(interactionCoolDown);
            isInteracting = false;
        }

        protected virtual void OnInteraction()
        {
        }
        #endregion
    }
}
