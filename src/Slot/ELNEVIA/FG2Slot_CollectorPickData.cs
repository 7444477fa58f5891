/*
 * Stores one pick's full value and its type, coin if the value is positive and junk otherwise.
 * Value returns a halved amount while a split is active, and LevelUp doubles that amount until it
 * reaches the full value again.
 */
using QuavoVia;
using UnityEngine;

namespace Slot.ELNEVIA
{
	public class FG2Slot_CollectorPickData
	{
		public int Value => this.hasSplitedValue ? this.splitedValue : this.totalPickValue;
		
		public COIN_TYPE PickType => this.type;

		private int totalPickValue;
		private int splitedValue;

		private COIN_TYPE type;

		private bool hasSplitedValue;
		
		public void LevelUp()
		{
			// Example: a total of 8 built with two level-ups starts at 2, then LevelUp gives 4,
			// then 8, which ends the split.
			this.splitedValue = this.splitedValue < this.totalPickValue ? (this.splitedValue > 0 ? this.splitedValue * 2 : 1) : this.totalPickValue;
			
			if (this.splitedValue >= this.totalPickValue)
			{
				this.splitedValue = this.totalPickValue;
				this.hasSplitedValue = false;
			}
		}

		public FG2Slot_CollectorPickData(int value, int levelUpCount = 0)
		{
			this.totalPickValue = value;
			this.type = this.totalPickValue > 0 ? COIN_TYPE.COIN : COIN_TYPE.JUNK;
			this.hasSplitedValue = false;
			
			if (levelUpCount > 0)
			{
				this.splitedValue = this.totalPickValue;
				
				// Integer halving rounds down, so a total of 3 with two level-ups ends at 0.
				for (int i = 0; i < levelUpCount; i++)
					this.splitedValue /= 2;
				
				this.hasSplitedValue = true;
			}
		}
	}
}
