/*
 * Drives the win-line presentation of a modular grid by listening to its state changes. On
 * Anticipation or Reveal it clears earlier lines. On WinLine it builds line configs from the
 * grid's current data, fades every slot, highlights all winning slots together and moves the grid
 * to Prize. On WinLineLoop it ends the ticket when not in a bonus, cycles to the next line unless
 * autoplay is on, and parks the grid in WaitingWinLineLoopFinish. A timed event processed each
 * Update then returns the grid to WinLineLoop after WinLineLoopStartDelaySeconds, so the loop
 * repeats until some other state takes over.
 */
using System;
using System.Collections.Generic;
using Games.WFD2._Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace _Core._Scripts
{
	public class WFD_BaseModularGridWinLine : MonoBehaviour
	{
		[SerializeField] protected WFD_ModularGrid modularGrid = null;
		[SerializeField] protected AbstractFadeController fadeController = null;
		/// <summary>
		/// The two border sizes are normalized offsets added to every slot position computed in
		/// GetSlotPosition.
		/// </summary>
		[SerializeField] protected float verticalBorderSize = 0.15f;
		[SerializeField] protected float horizontalBorderSize = 0.1f;
		[SerializeField] protected TMP_Text targetWinLinePrizeText = null;
		[SerializeField] protected PlayableDirector targetWinLinePrizeDirector = null;

		[SerializeField] protected Games.WFD2._Scripts.WFD_GridAudio gridAudio = null;

		[field: SerializeField] protected float WinLineLoopStartDelaySeconds { get; private set; }
		protected TimedEvents _timedEvents = new TimedEvents();
		protected List<WinLineConfig> winLines = new List<WinLineConfig>();
		protected int currentWinLineIndex;

		protected virtual void Start()
		{
			if (modularGrid)
				modularGrid.EvtStateChanged += OnGridStateChanged;
		}

		protected virtual void OnDestroy()
		{
			if (modularGrid)
				modularGrid.EvtStateChanged -= OnGridStateChanged;
		}

		protected virtual void Update()
		{
			_timedEvents.ProcessEvents();
		}

		protected virtual void OnGridStateChanged(GridState currentState, GridState lastState)
		{
			switch (currentState)
			{
				case GridState.Anticipation:
				case GridState.Reveal:
					Cleanup();
					break;

				case GridState.WinLine:
					SetupWinLines(GetWinlineData());
					ShowWinLines();
					MoveToNextState();
					break;

				case GridState.WinLineLoop:
					{
						// Re-entering from the wait state skips the ticket end, which already
						// happened on the first pass; the grid's own flag also makes
						// EndCurrentTicket run once per reveal.
						if (lastState != GridState.WaitingWinLineLoopFinish)
						{
							if (!Singleton<AbstractGameController>.Instance.InBonus)
								modularGrid.EndCurrentTicket();
						}

						// With autoplay on, no line is cycled, but the timer in MoveToNextState is
						// still queued.
						if (!MainButtonBar.instance.IsAutoPlayOn)
						{
							ShowNextWinLine();
						}

						MoveToNextState();
					}
					break;
			}
		}

		protected virtual WinlineData[] GetWinlineData()
		{
			return modularGrid.currentData?.winlinesData;
		}

		protected virtual void MoveToNextState()
		{
			switch (modularGrid.CurrentState)
			{
				case GridState.WinLine:
					modularGrid.CurrentState = GridState.Prize;
					break;

				case GridState.WinLineLoop:
					modularGrid.CurrentState = GridState.WaitingWinLineLoopFinish;
					// The state assignment above fires EvtStateChanged synchronously; this timer
					// then restores WinLineLoop after the delay.
					_timedEvents.AddTimedEvent(
						"MoveToWinLineLoop",
						WinLineLoopStartDelaySeconds,
						WinLineLoopCheck);
					break;

				case GridState.WaitingWinLineLoopFinish:
					modularGrid.CurrentState = GridState.WinLineLoop;
					break;
			}
		}

		protected virtual void WinLineLoopCheck()
		{
			// If anything else changed the state during the delay, for example a new Reveal, the
			// loop is not restarted.
			if (modularGrid.CurrentState != GridState.WaitingWinLineLoopFinish)
				return;

			modularGrid.CurrentState = GridState.WinLineLoop;
		}

		// Organizes the winlines so they can be managed centrally by index
		protected virtual void SetupWinLines(WinlineData[] winLinesData)
		{
			currentWinLineIndex = 0;

			if (winLinesData == null)
				return;

			// Configs are appended here; the list is emptied only by Cleanup, which runs on
			// Anticipation and Reveal.
			for (int i = 0; i < winLinesData.Length; ++i)
			{
				WinLineConfig config = new WinLineConfig();
				config.targetPositions = new List<Vector2>();
				WinlineData winLineData = winLinesData[i];
				// Sorts the grid data's own slot list in place.
				winLineData.slotIndexes.Sort(SortIndexesByColumn);

				for (int j = 0; j < winLineData.slotIndexes.Count; ++j)
				{
					config.targetPositions.Add(GetSlotPosition(winLineData.slotIndexes[j]));
				}

				config.prize = winLineData.prize;
				// The config shares this list with the grid data, so Cleanup's Clear empties it
				// there as well.
				config.slotIndexes = winLineData.slotIndexes;
				winLines.Add(config);
			}
		}

		/// <summary>
		/// Orders slot indexes by column (index modulo grid width); with width 5, indexes 7 and 3
		/// compare as columns 2 and 3, so 7 comes first.
		/// </summary>
		private int SortIndexesByColumn(int x, int y)
		{
			if ((x % modularGrid.Bounds.x) <= (y % modularGrid.Bounds.x))
				return -1;

			return 1;
		}

		/// <summary>
		/// Returns a normalized position with y measured from the top. For bounds 5x3 and index 7:
		/// column 2 and row 1 give x = 0.1 + 0.4 = 0.5 and y = 1 - (0.15 + 0.333) ≈ 0.517.
		/// </summary>
		private Vector2 GetSlotPosition(int slotIndex)
		{
			int column = slotIndex % modularGrid.Bounds.x;
			int row = slotIndex / modularGrid.Bounds.x;
			float cellWidth = 1f / modularGrid.Bounds.x;
			float cellHeight = 1f / modularGrid.Bounds.y;
			float x = column * cellWidth;
			float y = row * cellHeight;

			return new Vector2(horizontalBorderSize + x, 1f - (verticalBorderSize + y));
		}

		public virtual void Cleanup()
		{
			UnFadeSlots();

			// Slot animations are reset from the configs before the lists are cleared, because the
			// configs are the only record of which slots were triggered.
			for (int i = 0; i < winLines.Count; i++)
			{
				var conf = winLines[i];
				for (int j = 0; j < conf.slotIndexes.Count; ++j)
				{
					var slotIndex = conf.slotIndexes[j];
					modularGrid.Slots[slotIndex].ResetAnimation();
				}
				conf.slotIndexes.Clear();
				conf.targetPositions.Clear();
			}
			ClearWinLine();
			winLines.Clear();
		}

		protected virtual void UnFadeSlots()
		{
			for (int i = 0; i < modularGrid.Slots.Count; i++)
			{
                UnFadeTargetSlot(modularGrid.Slots[i]);
            }
		}

		protected virtual void UnFadeTargetSlot(AbstractGridSlot slot)
		{
			fadeController.UnFadeTargetObject(slot.transform, false);
		}

		protected virtual void FadeSlots()
		{
			for (int i = 0; i < modularGrid.Slots.Count; i++)
			{
				FadeTargetSlot(modularGrid.Slots[i]);
			}
		}

		protected virtual void FadeTargetSlot(AbstractGridSlot slot)
		{
			fadeController.FadeTargetObject(slot.transform, false);
		}

		protected virtual void ShowWinLines()
		{
			// Nothing is faded when there are no winning lines.
			if(winLines.Count <= 0)
				return;

			FadeSlots();

            for (int i = 0; i < winLines.Count; i++)
            {
				var conf = winLines[i];
				ShowWinLine(conf, true);
            }

			// Starts the cabinet light win sequence once, after all lines are shown.
			Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController.PlaySequence("BaseGame_Win", "BaseGame_Idle", 2f);
        }

        protected virtual void ShowNextWinLine()
        {
            if (winLines.Count <= 0)
                return;

            FadeSlots();

            currentWinLineIndex++;

            if (currentWinLineIndex >= winLines.Count)
                currentWinLineIndex = 0;

            var conf = winLines[currentWinLineIndex];
            ShowWinLine(conf, false);
        }

        protected virtual void ShowWinLine(WinLineConfig winLineConfigs, bool firstLoop)
		{
			// The prize label and its timeline are used only while single lines are cycling, and
			// only when both are assigned.
			if (!firstLoop && targetWinLinePrizeText && targetWinLinePrizeDirector)
			{
				targetWinLinePrizeText.text = PulltabsUtility.FormatCash(winLineConfigs.prize);
				targetWinLinePrizeDirector.Play();
			}

			gridAudio.OnWinLineState();
            for (int i = 0; i < winLineConfigs.slotIndexes.Count; i++)
			{
                var slotIndex = winLineConfigs.slotIndexes[i];
                var targetSlot = modularGrid.Slots[slotIndex];
                UnFadeTargetSlot(targetSlot);
                targetSlot.Trigger();
            }
		}

		protected virtual void ClearWinLine()
		{
			// Stopping, rewinding to time 0 and evaluating returns the timeline's bound objects to
			// their first frame.
			if (targetWinLinePrizeDirector)
			{
				targetWinLinePrizeDirector.Stop();
				targetWinLinePrizeDirector.time = 0;
				targetWinLinePrizeDirector.Evaluate();
			}
		}
	}
}
