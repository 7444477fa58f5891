/*
 * Filters a paytable array through a subclass test and keeps the matches, in input order, in a
 * reusable array exposed by PaytableValues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DoubleEagle
{
    public abstract class DE_PaytableFilterHandlerBase<PAYTABLE> where PAYTABLE: class
    {
        public PAYTABLE[] PaytableValues => paytableValues;


        protected string formIDFilter;

        private PAYTABLE[] paytableValues;


        private List<PAYTABLE> paytableValuesAuxList = new List<PAYTABLE>();

        public DE_PaytableFilterHandlerBase(string formIDFilter) 
        {
            this.formIDFilter = formIDFilter;       
        }

        protected abstract bool PaytableValidation(PAYTABLE paytable);

        public void Update(PAYTABLE[] paytable)
        {
            int count = 0;
            // The helper list is cleared on each call so earlier matches never carry over; an
            // empty input or no matches leaves a zero-length array.
            paytableValuesAuxList.Clear();
            for (int i = 0; i < paytable.Length; i++)
            {
                if (PaytableValidation(paytable[i]))
                {
                    paytableValuesAuxList.Add(paytable[i]);

                    count++;
                }
            }

            if (paytableValues == null)
            {
                paytableValues = new PAYTABLE[count];
            }
            else if (paytableValues.Length != count)
            {
                // Array.Resize places a new array in the field, so callers holding an earlier
                // PaytableValues reference keep the old contents; an unchanged count reuses the
                // same array.
                Array.Resize(ref paytableValues, count);
            }

            for (int i = 0; i < count; i++)
            {
                paytableValues[i] = paytableValuesAuxList[i];
            }
        }
    }
}
