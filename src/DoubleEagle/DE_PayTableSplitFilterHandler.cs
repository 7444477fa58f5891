/*
 * Applies the shared paytable filter to split paytable values, keeping the entries whose FormId
 * contains the filter text.
 */
using System;

namespace DoubleEagle
{
    public class DE_PaytableSplitFilterHandler : DE_PaytableFilterHandlerBase<PaytableSplitValues>
    {
        public DE_PaytableSplitFilterHandler(string formIDFilter) : base(formIDFilter)
        {
        }

        protected override bool PaytableValidation(PaytableSplitValues paytable)
        {
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
