/*
 * Keeps only the PaytableSplitValues entries whose FormId contains the filter string given at
 * construction, while the base class builds and resizes the result array.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Debug = UnityEngine.Debug;
using System.Linq;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_PaytableSplitFilterHandler : FG2Slot_PaytableFilterHandlerBase<PaytableSplitValues>
    {
        public FG2Slot_PaytableSplitFilterHandler(string formIDFilter)
            : base(formIDFilter)
        {
        }

        protected override bool PaytableValidation(PaytableSplitValues paytable)
        {
            // Ordinal, case-sensitive substring test on FormId.
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
