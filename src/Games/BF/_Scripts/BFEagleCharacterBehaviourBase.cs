/*
 * Base class for the eagle character, reacting to grid events and to player taps. Start subscribes
 * virtual handlers, empty here, to the grid's reveal, expectation and anticipation events for
 * subclasses to override. An optional interaction button calls OnInteraction only when the
 * subclass reports an idle state and no cooldown is running. It then blocks further interactions
 * for interactionCoolDown seconds.
 */
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using DG.Tweening;
using Games.BF._Scripts;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.BF._Scripts
{
	public abstract class BFEagleCharacterBehaviourBase : MonoBehaviour
	{
		[Header("Interaction")]
		[SerializeField] GenericButton interactionButton;
		/// <summary>
		/// Cooldown in seconds after each accepted interaction.
		/// </summary>
		[SerializeField] float interactionCoolDown = 5f;

		protected Coroutine animationCoroutine;
		protected CoroutineHandler coroutineHandler;
		protected BFGameController gameController;
		/// <summary>
		/// Created in Start alongside coroutineHandler, both bound to this component; neither is
		/// used in this class.
		/// </summary>
		protected CoroutineHandler endExpectationCoroutienHandler;

		private bool isInteracting;

		protected virtual void Start()
		{
			endExpectationCoroutienHandler = new(this);
			coroutineHandler = new(this);
			// The controller and its BFGrid must exist by Start, because the handlers are
			// subscribed directly on the grid.
			gameController = Singleton<AbstractGameController>.InstanceAs<BFGameController>();
			BFGrid grid = gameController.GetGrid<BFGrid>();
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

		protected abstract bool IsIdleState();
		/// <summary>
		/// Virtual hook that Start does not subscribe to anything.
		/// </summary>
		protected virtual void GameController_OnGoldModeChangeEndEvent(bool goldMode) { }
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

		private void Interact()
		{
			// Taps are dropped when the character is not idle or a cooldown is still running.
			if (!IsIdleState() || isInteracting) return;

			StartCoroutine(InteractionCoolDown());
		}

		private IEnumerator InteractionCoolDown()
		{
			// The flag is set before OnInteraction runs, so taps during it are rejected. With the
			// default 5, the next tap is accepted 5 seconds later.
			isInteracting = true;
			OnInteraction();
			yield return WaitForSecondsCustom.Get(interactionCoolDown);
			isInteracting = false;
		}

		protected virtual void OnInteraction()
		{
		}
	}
}
