using UnityEngine;

namespace ELNEVIA
{
	public class ELNEVIA_PaytableSplitFilterHandler : ELNEVIA_PaytableFilterHandlerBase<PaytableSplitValues>
	{
		public ELNEVIA_PaytableSplitFilterHandler(string formIDFilter) : base(formIDFilter)
		{ }

		/// <summary>
		/// Uses the same substring rule as ELNEVIA_PaytableFilterHandler.
		/// </summary>
		protected override bool PaytableValidation(PaytableSplitValues paytable)
		{
			return paytable.FormId.Contains(formIDFilter);
		}
	}
}
