/*
 * Abstract base for a character that reacts to grid events and to taps. In Start it finds the game
 * controller's grid and subscribes its empty virtual hooks to the reveal, expectation and
 * anticipation events; subclasses override only the hooks they need. A tap runs OnInteraction,
 * then blocks further taps for a cooldown.
 */
using _Core._Scripts.Utility;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public abstract class FG2Slot_EagleCharacterBehaviourBase : MonoBehaviour
    {
        [Header("Interaction")]
        [SerializeField] private GenericButton interactionButton;
        /// <summary>
        /// Seconds after a tap during which further taps are ignored. With 5, a second tap 3
        /// seconds after the first does nothing.
        /// </summary>
        [SerializeField] private float interactionCoolDown = 5f;

        protected Coroutine animationCoroutine;
        protected CoroutineHandler coroutineHandler;
        protected CoroutineHandler endExpectationCoroutienHandler;
        protected FG2Slot_GameController gameController;

        private bool isInteracting;

        protected abstract bool IsIdleState();

        /// <summary>
        /// Overrides must call this base. It creates the coroutine handlers and the grid
        /// subscriptions that the hooks rely on.
        /// </summary>
        protected virtual void Start() {
            endExpectationCoroutienHandler = new CoroutineHandler(this);
            coroutineHandler = new CoroutineHandler(this);

            gameController = Singleton<AbstractGameController>.InstanceAs<FG2Slot_GameController>();
            var gridBase = gameController.GetGrid<FG2Slot_Grid>();

            gridBase.OnRevealFinishedEvent += OnGridRevealFinishedEvent;
            gridBase.OnExpectationStartEvent += OnExpectationStartEvent;
            gridBase.OnColumnExpectationEndEvent += OnExpectationColumnEndEvent;
            gridBase.OnAnticipationStartEvent += OnAnticipationStartEvent;
            gridBase.OnAnticipationEndEvent += OnAnticipationEndEvent;

            if (interactionButton != null) {
                interactionButton.onClick.AddListener(Interact);
            }
        }

        protected virtual void GameController_OnGoldModeChangeEndEvent(bool goldMode) {
        }

        protected virtual void OnAnticipationEndEvent() {
        }

        protected virtual void OnAnticipationStartEvent(float duration) {
        }

        protected virtual void OnExpectationColumnEndEvent(int columnIndex) {
        }

        protected virtual void OnExpectationStartEvent(System.Collections.Generic.List<int> columns) {
        }

        protected virtual void OnGridRevealFinishedEvent() {
        }

        /// <summary>
        /// Ignored unless the subclass reports an idle state and no cooldown is running.
        /// </summary>
        private void Interact() {
            if (!IsIdleState() || isInteracting) {
                return;
            }
            StartCoroutine(InteractionCouroutine());
        }

        protected virtual void OnInteraction() {
        }

        /// <summary>
        /// isInteracting stays true for the whole cooldown, which is what blocks repeated taps in
        /// Interact.
        /// </summary>
        System.Collections.IEnumerator InteractionCouroutine() {
            isInteracting = true;
            OnInteraction();
            yield return WaitForSecondsCustom.Get(interactionCoolDown);
            isInteracting = false;
        }
    }
}
