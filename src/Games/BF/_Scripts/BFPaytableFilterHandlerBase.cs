/*
 * Filters a paytable array down to the entries a subclass predicate accepts. Update gathers
 * matches into a reused list, sizes the kept array to the match count, and copies the matches over
 * in input order.
 */
using System;
using System.Collections.Generic;

namespace Games.BF._Scripts
{
    public abstract class BFPaytableFilterHandlerBase<PAYTABLE> where PAYTABLE : class
    {
        protected string formIDFilter;
        
        //Array to share data, don't create new instances to avoid GC
        private PAYTABLE[] paytableValues;
        public PAYTABLE[] PaytableValues => paytableValues;

        //List to update array of values
        private readonly List<PAYTABLE> paytableValuesAuxList = new List<PAYTABLE>();
        
        public BFPaytableFilterHandlerBase(string formIDFilter)
        {
            this.formIDFilter = formIDFilter;
        }

        protected abstract bool PaytableValidation(PAYTABLE paytable);

        public void Update(PAYTABLE[] paytable)
        {
            int count = 0;
            paytableValuesAuxList.Clear();
            for (int i = 0; i < paytable.Length;i++)
            {
                if (PaytableValidation(paytable[i]))
                {
                    paytableValuesAuxList.Add(paytable[i]);
                    count++;
                }
            }

            // The first call creates the array. With no matches it is empty, not null.
            if (paytableValues == null)
            {
                paytableValues = new PAYTABLE[count];
            }
            else if (paytableValues.Length != count)
            {
                // Array.Resize allocates a new array when the length changes, so a reference taken
                // from PaytableValues before a count change keeps the old contents.
                Array.Resize(ref paytableValues, count);
            }

            for (int i = 0; i < count; i++)
            {
                paytableValues[i] = paytableValuesAuxList[i];
            }
        }
    }
}
