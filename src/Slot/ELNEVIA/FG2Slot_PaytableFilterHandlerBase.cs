/*
 * Filters a paytable array into a reused result array. Update runs each entry through the
 * subclass's PaytableValidation and collects the matches in their original order. It resizes the
 * array exposed by PaytableValues only when the match count changes. PaytableValues is null until
 * the first Update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public abstract class FG2Slot_PaytableFilterHandlerBase<PAYTABLE> where PAYTABLE : class
    {
        protected string formIDFilter;
        List<PAYTABLE> paytableValuesAuxList = new List<PAYTABLE>();

        private PAYTABLE[] paytableValues;

        public PAYTABLE[] PaytableValues
        {
            get
            {
                return paytableValues;
            }
        }

        public FG2Slot_PaytableFilterHandlerBase(string formIDFilter)
        {
            this.formIDFilter = formIDFilter;
        }

        public void Update(PAYTABLE[] paytable)
        {
            int newSize = 0;
            // Cleared so matches from the previous call don't carry over.
            paytableValuesAuxList.Clear();
            for (int i = 0; i < paytable.Length; i++)
            {
                if (PaytableValidation(paytable[i]))
                {
                    paytableValuesAuxList.Add(paytable[i]);
                    newSize++;
                }
            }

            if (paytableValues == null)
            {
                paytableValues = new PAYTABLE[newSize];

            }
            else if (paytableValues.Length != newSize)
            {
                // Array.Resize allocates a new array, so a reference taken earlier keeps the old
                // contents. For example, 5 entries with 3 matches gives length 3, and a later call
                // with 3 matches overwrites that same array in place.
                Array.Resize(ref paytableValues, newSize);
            }

            //// Assigns values
            for (int i = 0; i < newSize; i++)
            {
                paytableValues[i] = paytableValuesAuxList[i];
            }
        }

        /// <summary>
        /// Returns true for entries that belong in PaytableValues.
        /// </summary>
        protected abstract bool PaytableValidation(PAYTABLE paytable);

    }
}
