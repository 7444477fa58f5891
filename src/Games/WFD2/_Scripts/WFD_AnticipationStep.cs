/*
 * Anticipation step for the WFD grid. When a slot value is set, a slot showing the grid's
 * substitution symbol gets a prize label from the freeplays data, but only while the data has
 * symbol values; every other slot hides its label. After the reveal, MoveToNextState picks the
 * next grid state. It goes to Collect when collectables exist. Otherwise it goes to WinLine for
 * bonus names containing "bonus1" or for non-bonus results with winline data. In every other case
 * it goes to None and reports the reveal as ended.
 */
using System.Linq;
using UnityEngine;
using _Core._Scripts;
using Random = UnityEngine.Random;
using SlotsGame.SharedResources;


namespace Games.WFD2._Scripts
{
	public class WFD_AnticipationStep : WFD_BaseModularGridAnticipation
	{
		WFD_Grid wfdGrid;
        public WFD_DragonTreasureGrid firelinkGrid;

		protected override void Start ()
		{
			base.Start ();
			// The as-cast gives null when modularGrid is another grid type. wfdGrid is read in
			// SetSlotValue only when the current data has symbol values.
			wfdGrid = modularGrid as WFD_Grid;
		}

		protected override void SetSlotValue(AbstractGridSlot slot, int slotIndex)
		{
			base.SetSlotValue(slot, slotIndex);
			WFD_GridSlot wfdSlot = (WFD_GridSlot)slot;

			bool gridHasSubstitutionValues;
			if (modularGrid.currentData.hasSymbolValues &&
			    slot.Symbol == wfdGrid.SymbolForSubstitutionValues)
				gridHasSubstitutionValues = true;
			else
				gridHasSubstitutionValues = false;

			if (gridHasSubstitutionValues)
			{
				WFD_FreeplaysData freeplaysData = modularGrid.currentData.freeplaysData as WFD_FreeplaysData;
				// Uses 5 per row/column step; for example, slot 7 gives column 2 and row 1 and reads
				// prizes[0][2][1].
				int column = slotIndex % 5;
				int row = Mathf.FloorToInt(slotIndex / 5);
				if (freeplaysData != null)
					wfdSlot.SetPrizeText(freeplaysData.prizes[0][column][row]);
			}
			else
			{
				wfdSlot.HidePrizeText();
			}
		}

		protected override void RevealStarted(SymbolType[] symbolTypesParam, ExpectationData[] currentDataExpectationsData)
		{
			for (int i = 0; i < modularGrid.Slots.Count; i++)
			{
				WFD_GridSlotSymbol gridSlotSymbol = (WFD_GridSlotSymbol)modularGrid.Slots[i].SlotSymbol;
			}
			base.RevealStarted (symbolTypesParam, currentDataExpectationsData);
		}

		protected override void MoveToNextState()
		{
			Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended", 0f);
			if (collectManager.HasCollectables(modularGrid.currentData.symbols))
			{
				modularGrid.CurrentState = GridState.Collect;
			}
			else
			{
				string[] bonusExceptions = new string[] { "bonus1" };
				bool isFreespinBonus = false;
				// Each pass overwrites the flag. With the single entry, the result is just whether
				// bonusName contains "bonus1". A null or empty name leaves it false.
				foreach (string bonus in bonusExceptions)
				{
					if (!string.IsNullOrEmpty(modularGrid.currentData.bonusName))
						isFreespinBonus = modularGrid.currentData.bonusName.Contains(bonus) ? true : false;
				}

				if (!isFreespinBonus)
				{
					// For example, a non-bonus result with winline data goes to WinLine. A bonus
					// result, or one with null winlinesData, ends the reveal here.
					if (!modularGrid.currentData.IsBonus && modularGrid.currentData.winlinesData != null)
					{
						modularGrid.CurrentState = GridState.WinLine;
					}
					else
					{
						modularGrid.CurrentState = GridState.None;
						Singleton<AbstractGameController>.Instance.RevealInEnded();
					}
				}
				else
				{
					modularGrid.CurrentState = GridState.WinLine;
				}
			}
		}

		protected override void UnFadeTargetSlot(AbstractGridSlot slot)
		{
			// The second argument is true only for wild and SuperWild symbols.
			fadeController.UnFadeTargetObject(slot.transform, (slot.Symbol == SymbolType.wild || slot.Symbol == SymbolType.SuperWild));
		}
	}
}
