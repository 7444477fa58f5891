/*
 * Grid of slots with a state machine, CurrentState, whose changes are broadcast to listeners such
 * as the win-line step. Each reveal starts in Anticipation or Reveal. After a server ticket
 * failure the grid restores its starting symbols. Slots are taken in serialized list order, and
 * each one gets 2D coordinates from its list index and, where one is set, a starting symbol.
 * EndCurrentTicket reports the end of a reveal to the game controller once per reveal, and
 * PlayReveal rearms it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace _Core._Scripts
{
	public class WFD_ModularGrid : AbstractGrid
	{
		[SerializeField] protected List<AbstractGridSlot> gridSlots = new List<AbstractGridSlot>();
		[SerializeField] protected List<SymbolType> expectationSymbols = new List<SymbolType>();
		[SerializeField] protected List<SymbolType> startingSymbols = new List<SymbolType>();
		[field: SerializeField] protected WFD_BaseModularGridWinLine WinLineStep { get; private set; }

		[SerializeField] protected float gridResetDelay = 0f;
		[SerializeField] protected bool skipAnticipation = false;
		protected GridState currentState;
		private Coroutine gridResetRoutine = null;
		private bool endedCurrentTicket;

		public override bool RevealPerColumn => true;
		public override List<SymbolType> ExpectationSymbols => expectationSymbols;
		public SymbolType[] StartingSymbols => startingSymbols.ToArray();

		public GridState CurrentState
		{
			get { return currentState; }
			set
			{
				// Assigning the same state does nothing, so listeners never hear of a no-op
				// change.
				if (currentState == value)
					return;

				GridState lastState = currentState;
				currentState = value;

				// Fires synchronously with (new, previous), so a listener that sets the state
				// again triggers a nested event.
				EvtStateChanged?.Invoke(currentState, lastState);
            }
		}

		public event Action<GridState, GridState> EvtStateChanged;

		/// <summary>
		/// True only when the raw gameplay dictionary has an "anticipation" entry that is true;
		/// that entry must hold a bool for the cast to succeed.
		/// </summary>
		protected bool HasAnticipation =>
			currentData?.gameplayRawData != null &&
			currentData.gameplayRawData.ContainsKey("anticipation") &&
			(bool)currentData.gameplayRawData["anticipation"];
		public bool HasAnticipationReels => HasAnticipation;

        private void OnEnable()
        {
			// Subscribed only while the grid is enabled, so a disabled grid ignores ticket
			// failures.
			Games.WFD2._Scripts.WFD_GameController.OnServerTicketFail += SetInitSymbol;
        }
		private void OnDisable()
		{
			Games.WFD2._Scripts.WFD_GameController.OnServerTicketFail -= SetInitSymbol;
		}

		private void SetInitSymbol()
		{
			if (gridSlots.Count == 0 || startingSymbols.Count == 0)
				return;

			// A later failure restarts the reset, so only one reset routine runs at a time.
			if (gridResetRoutine != null)
				StopCoroutine(gridResetRoutine);

			gridResetRoutine = StartCoroutine(ResetGridRoutine());
		}

		/// <summary>
		/// Waits gridResetDelay, restores the first startingSymbols.Count slots, waits again, and
		/// then re-enables the button bar. There must be at least that many slots. Each slot must
		/// be a WFD_GridSlot, and each symbol needs a first child with an Animator and a
		/// RectTransform.
		/// </summary>
		IEnumerator ResetGridRoutine()
		{

			yield return new WaitForSeconds(gridResetDelay);

			for (var i = 0; i < startingSymbols.Count; i++)
			{
				gridSlots[i].SetSymbol(startingSymbols[i]);
				(gridSlots[i] as Games.WFD2._Scripts.WFD_GridSlot).HidePrizeText();
				(gridSlots[i] as Games.WFD2._Scripts.WFD_GridSlot).ResetTransform();

				gridSlots[i].SlotSymbol.localPosition = Vector3.zero;

				var child = gridSlots[i].SlotSymbol.transform.GetChild(0);
				child.GetComponent<Animator>().enabled = false;
				var symbolRectTransform = child.GetComponent<RectTransform>();

					// Stretching the anchors over the whole parent with zero offsets makes the
					// symbol fill its slot exactly.
					symbolRectTransform.anchorMin = new Vector2(0f, 0f);
					symbolRectTransform.anchorMax = new Vector2(1f, 1f);
					symbolRectTransform.pivot = new Vector2(0.5f, 0.5f);

					symbolRectTransform.offsetMin = Vector2.zero;
					symbolRectTransform.offsetMax = Vector2.zero;

				symbolRectTransform.localPosition = Vector3.zero;

				symbolRectTransform.localScale = Vector3.one;
				symbolRectTransform.eulerAngles = Vector3.zero;
			}

			yield return new WaitForSeconds(gridResetDelay);
			MainButtonBar.instance.ToggleButtons(true);

		}

        protected override void Setup()
		{
			base.Setup();
			// Goes through the setter, so listeners hear the change unless the state is already
			// None.
			CurrentState = GridState.None;
		}

		protected override void AssembleSlots()
		{
			slots.Clear();

			for (int i = 0; i < gridSlots.Count; ++i)
			{
				var gridSlot = gridSlots[i];
				// Coordinates come from the list index and the grid bounds, so list order decides
				// where each slot sits.
				gridSlot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
				slots.Add(gridSlot);

				// Slots beyond the end of startingSymbols keep their current symbol.
				if (startingSymbols.Count > 0 && i < startingSymbols.Count)
					gridSlot.SetSymbol(startingSymbols[i]);
			}
		}


		public override void CancelWinlines()
		{
			WinLineStep.Cleanup();
		}

		protected override void PlayReveal()
		{
			// Rearms EndCurrentTicket for this reveal.
			endedCurrentTicket = false;
			// Anticipation is used only when the ticket data asks for it and skipAnticipation is
			// off.
			if (HasAnticipation && !skipAnticipation)
				CurrentState = GridState.Anticipation;
			else
				CurrentState = GridState.Reveal;
		}

		/// <summary>
		/// Yields once and ends; no reveal work happens here.
		/// </summary>
		protected override IEnumerator Reveal_Routine()
		{
			yield return 0;
		}

		public virtual void EndCurrentTicket()
		{
			// Repeat calls within the same reveal, such as later passes through the win-line loop,
			// do nothing.
			if (!endedCurrentTicket)
			{
				Singleton<AbstractGameController>.Instance.RevealInEnded();
				endedCurrentTicket = true;
			}
		}
	}
}
