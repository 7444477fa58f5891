/*
 * Drives the reveal of a reel slot grid: Reveal_Routine hides every column (spinning the blur
 * reels when canSpin is set), writes the result symbols into the slots, then reveals them again
 * column by column. Slots come from slotsList in order, so list index, slot coordinates and the
 * indices in defaultRevealSlotSteps all refer to the same slot. The WaitWhile fields built in
 * Start let the routines block until no slot is still appearing or hiding, and column events are
 * raised from one slot per column. A failed ticket stops the reels and resets every slot to
 * startingSymbols.
 */
using DG.Tweening;
using QuavoVia.Pool;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using _Core._Scripts.Utility;
using Random = System.Random;

namespace ELNEVIA
{
	/// <summary>
	/// Slots are stored row by row, and each reveal step is one column. RevealIn_Routine uses the
	/// step index to pick the reel and the stop sound, so elnevia_Reels and
	/// m_reelStopCustomAudioClipSFX need one entry per step.
	/// </summary>
	public class ELNEVIA_GridBase<GRIDSLOT> : AbstractGrid where GRIDSLOT : ELNEVIA_GridSlotBase
	{
		[SerializeField] protected ELNEVIA_RevealInSlotAnimationBehaviour revealInAnimationBehaviour = null;
		[SerializeField] protected ELNEVIA_RevealOutSlotAnimationBehaviour revealOutAnimationBehaviour = null;
		/// <summary>
		/// Order matters: AssembleSlots gives slotsList[i] the coordinates for index i and adds it
		/// to slots at that same index.
		/// </summary>
		[field: SerializeField] public List<GRIDSLOT> slotsList { get; protected set; } = new List<GRIDSLOT>();
		[SerializeField] private List<Sprite> symbolSprites = new List<Sprite>();

		public event Action<int> OnColumnRevealInEnded;
		public event Action<int> OnColumnRevealInBegin;
		public event Action<int> OnRevealAppearStepStarted;

		[Header("Blur Reel Settings")]
		[SerializeField]
		public ELNEVIA_Reel[] elnevia_Reels;

		/// <summary>
		/// Passed to each reel's StartSpining, together with startDelay, when reveal-out begins.
		/// </summary>
		public float spinSpeed = 0f;
		public float startDelay = 0.2f;
		/// <summary>
		/// Pause after a reel's loop is stopped and before its column's symbols appear; used only
		/// when canSpin is true.
		/// </summary>
		[SerializeField] protected float reelDelay;
		[SerializeField]
		[Tooltip("If true, the machine spins. If false, it uses cascading.")]
		public bool canSpin;

		/// <summary>
		/// Used twice by the ticket-failure reset: once before the slots are restored and once
		/// before the buttons are enabled again.
		/// </summary>
		[SerializeField] protected float gridResetDelay;
		/// <summary>
		/// Read by slot index during the ticket-failure reset, so it needs at least one entry per
		/// slot.
		/// </summary>
		public List<SymbolType> startingSymbols = new List<SymbolType>();
		[SerializeField] private List<SymbolType> expectationSymbols;
		public override List<SymbolType> ExpectationSymbols => expectationSymbols;
		[SerializeField] private List<SymbolType> removedSymbolsForScatterExpectations;
		public override List<SymbolType> RemovedSymbolsForScatterExpectations => removedSymbolsForScatterExpectations;

		/// <summary>
		/// Built in Start because they read slots; each instance is reused and holds the routine
		/// while any slot has the matching flag set.
		/// </summary>
		protected WaitWhile waitSymbolsAppearing;
		protected WaitWhile waitSymbolsTriggering;
		protected WaitWhile waitSymbolsHiding;
		protected WaitWhile waitSymbolsExpecting;
		/// <summary>
		/// Each inner array is one reveal step; with five slots per row, step 2 takes slots 2, 7
		/// and 12, one from each of the three rows. Overrides must keep every index below
		/// slots.Count.
		/// </summary>
		protected virtual int[][] defaultRevealSlotSteps { get; } = new int[][]
		{
			new int[] { 0, 5, 10 },
			new int[] { 1, 6, 11 },
			new int[] { 2, 7, 12 },
			new int[] { 3, 8, 13 },
			new int[] { 4, 9, 14 },
		};


		/// <summary>
		/// Optional hooks awaited by Reveal_Routine; an unset hook yields null, which in Unity only
		/// delays by one frame.
		/// </summary>
		public Func<IEnumerator> BeforeRevealInRoutine;
		public Func<IEnumerator> AfterRevealInRoutine;
		public Func<IEnumerator> BeforeRevealOutRoutine;

		[Header("SFX")]
		AudioPoolObject m_AudioPool;
		[SerializeField] CustomAudioClip m_reelSpinSFX;
		[SerializeField] protected List<CustomAudioClip> m_reelStopCustomAudioClipSFX;

		/// <summary>
		/// Held so a second ticket failure can stop the running reset before it starts a new one.
		/// </summary>
		Coroutine gridResetRoutine;

		protected virtual void Start()
		{
			waitSymbolsAppearing = new WaitWhile(() =>
			{
				for (int i = 0; i < slots.Count; i++)
				{
					if (slots[i].isAppearing)
					{
						return true;
					}
				}

				return false;
			});

			waitSymbolsTriggering = new WaitWhile(() =>
			{
				for (int i = 0; i < slots.Count; i++)
				{
					if (slots[i].isTriggering)
					{
						return true;
					}
				}

				return false;
			});

			waitSymbolsHiding = new WaitWhile(() =>
			{
				for (int i = 0; i < slots.Count; i++)
				{
					if (slots[i].isHiding)
					{
						return true;
					}
				}

				return false;
			});

			waitSymbolsExpecting = new WaitWhile(() =>
			{
				for (int i = 0; i < slots.Count; i++)
				{
					if (slots[i].isExpecting)
					{
						return true;
					}
				}

				return false;
			});

			// Column events are raised from one slot per column, so each fires once per column,
			// with that slot's x coordinate as the column index.
			void onSymbolColumnRevealInEnded(AbstractGridSlot slot)
			{
				OnColumnRevealInEnded?.Invoke(slot.GetCoords().x);
			}

			void onSymbolColumnRevealInBegin(AbstractGridSlot slot)
			{
				OnColumnRevealInBegin?.Invoke(slot.GetCoords().x);
			}

			// Hooks the slots at (0,0) through (4,0); these calls need those five slots to exist
			// when Start runs.
			this.GetGridSlot<GRIDSLOT>(0, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
			this.GetGridSlot<GRIDSLOT>(1, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
			this.GetGridSlot<GRIDSLOT>(2, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
			this.GetGridSlot<GRIDSLOT>(3, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
			this.GetGridSlot<GRIDSLOT>(4, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;

			this.GetGridSlot<GRIDSLOT>(0, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
			this.GetGridSlot<GRIDSLOT>(1, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
			this.GetGridSlot<GRIDSLOT>(2, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
			this.GetGridSlot<GRIDSLOT>(3, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
			this.GetGridSlot<GRIDSLOT>(4, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;

			(Singleton<AbstractGameController>.Instance as FG2GameController).OnTicketFailed += OnTicketFailedToArrive;
		}

		private void OnDestroy()
		{
			(Singleton<AbstractGameController>.Instance as FG2GameController).OnTicketFailed -= OnTicketFailedToArrive;
		}

		private void OnTicketFailedToArrive()
		{
			// Stopping the earlier routine keeps two resets from changing the slots at the same
			// time.
			if (gridResetRoutine != null)
			{
				StopCoroutine(gridResetRoutine);
			}
			gridResetRoutine = StartCoroutine(ResetWhenTicketFails());
		}
		protected override void AssembleSlots()
		{
			for (int i = 0; i < slotsList.Count; i++)
			{
				GRIDSLOT currentSlot = slotsList[i];
				// The bounds turn the list index into grid coordinates, so the inspector order of
				// slotsList decides where each slot sits.
				currentSlot.SetCoords(bounds.OneToBiDimensionalIterator(i));
				slots.Add(currentSlot);
			}
		}

		protected override void EndReveal()
		{
			base.EndReveal();

			InvokeRevealFinishedEvent();
		}

		public void RevealRoutine()
		{
			StartCoroutine(Reveal_Routine());
		}
		protected override IEnumerator Reveal_Routine()
		{
			// Fills every reel image with a random sprite from symbolSprites, which must not be
			// empty; the result shown in the slots is set separately by SetSymbols.
			System.Random rng = new Random();

			foreach (ELNEVIA_Reel elnevia_reel in elnevia_Reels)
			{
				foreach (SpriteRenderer image in elnevia_reel.Symbols)
				{
					int randomIndex = rng.Next(symbolSprites.Count);
					image.sprite = symbolSprites[randomIndex];

				}

				// Reels are shown only when canSpin is true; otherwise they stay hidden and only
				// the slot animations play.
				elnevia_reel.gameObject.SetActive(canSpin);
			}

			yield return BeforeRevealOutRoutine?.Invoke();

			yield return RevealOut_Routine();

			// In UiTouch mode the routine ends after reveal-out: no symbols are set, no reveal-in
			// runs and EndReveal is not called here.
			if ((Singleton<AbstractGameController>.Instance as FG2GameController).SelectedInputMode != InputMode.UiTouch)
			{
				// Symbols are written before reveal-in so each slot appears with the new result.
				SetSymbols(currentData.symbols);

				yield return BeforeRevealInRoutine?.Invoke();

				yield return RevealIn_Routine();
				yield return AfterRevealInRoutine?.Invoke();
				yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealEndDelay"));

				EndReveal();
			}
		}

		public override void SetSymbols(SymbolType[] symbols)
		{
			// Writes min(Slots.Count, symbols.Length) slots: with 15 slots and 12 symbols, slots
			// 12 to 14 keep their old symbols; extra symbols are ignored.
			for (int i = 0; i < Slots.Count; i++)
			{
				if (i > symbols.Length - 1)
				{
					break;
				}

				(Slots[i] as ELNEVIA_GridSlotBase).SetSymbol(symbols[i]);
			}
		}

		protected virtual IEnumerator RevealIn_Routine()
		{
			InvokeRevealSymbolsInStartedEvent();

			int revealSteps = defaultRevealSlotSteps.Length;

			int revealStep = 0;
			// Each step stops that column's reel and waits reelDelay (only when canSpin), makes
			// its slots appear, waits the column interval, then plays its stop sound; reels are
			// indexed only when spinning, the sound list always.
			while (revealStep < revealSteps)
			{
				int[] currentStep = defaultRevealSlotSteps[revealStep];

				if (canSpin)
				{
					elnevia_Reels[revealStep].SetLoopStatus(false);

					yield return new WaitForSeconds(reelDelay);
				}

				for (int s = 0; s < currentStep.Length; s++)
				{
					int slotIndex = currentStep[s];
					GRIDSLOT slot = slots[slotIndex] as GRIDSLOT;

					ELNEVIA_GridSlotSymbolBase gridSlotSymbolBase = slot.GetSlotSymbol<ELNEVIA_GridSlotSymbolBase>();
					// Assigned before Appear, because the symbol's Appear reads it to build its
					// reveal-in animation.
					gridSlotSymbolBase.revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
					slot.Appear();
				}

				OnRevealInStep(revealStep, currentStep);

				yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval());

				m_reelStopCustomAudioClipSFX[revealStep].Play();
				revealStep++;
			}

			// The column intervals do not wait for animations, so this waits until no slot is
			// still appearing before raising the ended event.
			yield return waitSymbolsAppearing;

			InvokeRevealSymbolsInEndedEvent();
		}
		protected virtual float GetRevealInColumnInterval()
		{
			return (float)AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval");
		}
		/// <summary>
		/// Returns true for every step except the last; with five steps, only step 4 gives false.
		/// </summary>
		protected virtual bool WaitForRevealStep(int currentStep, int[][] revealSteps)
		{
			return currentStep != revealSteps.Length - 1;
		}

		protected virtual IEnumerator RevealOut_Routine()
		{
			InvokeRevealSymbolsOutStartedEvent();

			int revealSteps = defaultRevealSlotSteps.Length;
			// All columns are hidden in the same frame, since this loop never yields; each reel
			// starts looping and spinning right after its column is hidden.
			for (int r = 0; r < revealSteps; r++)
			{
				int[] currentStep = defaultRevealSlotSteps[r];

				for (int c = 0; c < currentStep.Length; c++)
				{
					int slotIndex = currentStep[c];
					GRIDSLOT slot = slots[slotIndex] as GRIDSLOT;

					ELNEVIA_GridSlotSymbolBase gridSlotSymbolBase = slot.GetSlotSymbol<ELNEVIA_GridSlotSymbolBase>();
					gridSlotSymbolBase.revealOutAnimationBehaviour = revealOutAnimationBehaviour;
					slot.Hide();
				}
                if (canSpin)
                {
					elnevia_Reels[r].SetLoopStatus(true);
					elnevia_Reels[r]?.StartSpining(spinSpeed, startDelay);
				}
				

				OnRevealOutStep(r, currentStep);
			}

			// Waits until no slot is hiding, then for the configured end delay, before raising the
			// ended event.
			yield return waitSymbolsHiding;
			yield return WaitForSecondsCustom.Get((float)AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay"));

			InvokeRevealSymbolsOutEndedEvent();
		}

		protected void InvokeOnStepRevealStarted(int step)
		{
			OnRevealAppearStepStarted?.Invoke(step);
		}

		protected virtual void OnRevealInStep(int stepsIndex, int[] steps)
		{
		}

		protected virtual void OnRevealOutStep(int stepsIndex, int[] steps)
		{
		}

		/// <summary>
		/// Subclasses can override this to give slots a different reveal-in animation.
		/// </summary>
		protected virtual SlotSymbolAnimationBehaviour GetSlotAnimationInBehaviour()
		{
			return revealInAnimationBehaviour;
		}

		private IEnumerator ResetWhenTicketFails()
		{
			// Reel looping stops first, before the first gridResetDelay.
			foreach (var reel in elnevia_Reels)
			{
				reel.SetLoopStatus(false);
			}
			yield return new WaitForSeconds(gridResetDelay);

			// Each slot gets startingSymbols[i], a zero local symbol offset, a prize of 0 and a
			// reset animation; slots must be ELNEVIA_GridSlot for the ShowPrize cast.
			for (int i = 0; i < slots.Count; i++)
			{
				AbstractGridSlot slot = slots[i];
				slot.SetSymbol(startingSymbols[i]);
				slot.SlotSymbol.transform.localPosition = Vector3.zero;
				(slot as ELNEVIA_GridSlot).ShowPrize(0);
				slot.ResetAnimation();
			}

			yield return new WaitForSeconds(gridResetDelay);
			// Buttons come back only after the second delay, once the reset grid is in place.
			MainButtonBar.instance.ToggleButtons(true);
		}
	}
}
