/*
 * Keeps only the PaytableValues entries whose FormId contains the filter string given at
 * construction, while the base class builds the result array.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Debug = UnityEngine.Debug;
using System.Linq;
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_PaytableFilterHandler :FG2Slot_PaytableFilterHandlerBase<PaytableValues>
    {
        public FG2Slot_PaytableFilterHandler(string formIDFilter) : base(formIDFilter)
        {

        }
        protected override bool PaytableValidation(PaytableValues paytable)
        {
            // Ordinal substring match: a filter of "A1" accepts "A1" and "XA12".
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
