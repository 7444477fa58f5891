/*
 * Keeps a filtered copy of a paytable array: Update keeps the entries that the subclass's
 * PaytableValidation accepts, in input order, and stores them in a cached array that is resized
 * only when the number of matches changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELNEVIA
{
	public class ELNEVIA_PaytableFilterHandler : ELNEVIA_PaytableFilterHandlerBase<PaytableValues>
	{
		public ELNEVIA_PaytableFilterHandler(string formIDFilter) : base(formIDFilter)
		{ }

		protected override bool PaytableValidation(PaytableValues paytable)
		{
			// Case-sensitive substring match: a filter "A1" accepts form IDs "A1" and "XA12".
			return paytable.FormId.Contains(formIDFilter);
		}
	}

	public abstract class ELNEVIA_PaytableFilterHandlerBase<PAYTABLE> where PAYTABLE : class
	{
		protected string formIDFilter;

		private PAYTABLE[] paytableValues;
		public PAYTABLE[] PaytableValues => paytableValues;

		private List<PAYTABLE> paytableValuesAuxList = new List<PAYTABLE>();

		protected abstract bool PaytableValidation(PAYTABLE paytable);

		public ELNEVIA_PaytableFilterHandlerBase(string formIDFilter)
		{
			this.formIDFilter = formIDFilter;
		}

		public void Update(PAYTABLE[] paytable)
		{
			int validCount = 0;
			// The list is reused between calls; paytable must not be null, and an empty input
			// leaves a zero-length array.
			paytableValuesAuxList.Clear();

            for (int i = 0; i < paytable.Length; i++)
            {
				if(PaytableValidation(paytable[i]))
                {
					paytableValuesAuxList.Add(paytable[i]);
					validCount++;
				}
            }

			if (paytableValues == null)
			{
				paytableValues = new PAYTABLE[validCount];
			}
			else if (paytableValues.Length != validCount)
			{
                // Array.Resize puts a new array in the field, so a reference taken earlier from
                // PaytableValues keeps the old contents; with an unchanged count the same array is
                // overwritten in place.
                System.Array.Resize(ref paytableValues, validCount);
			}

			for (int i = 0; i < validCount; i++)
			{
				paytableValues[i] = paytableValuesAuxList[i];
			}
		}
	}
}
