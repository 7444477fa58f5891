/*
 * Keeps PaytableSplitValues entries whose FormId contains the filter string, using an ordinal,
 * case-sensitive match.
 */
namespace Games.BF._Scripts
{
    public class BFPaytableSplitFilterHandler : BFPaytableFilterHandlerBase<PaytableSplitValues>
    {
        public BFPaytableSplitFilterHandler(string formIDFilter) : base(formIDFilter)
        {
        }

        protected override bool PaytableValidation(PaytableSplitValues paytable)
        {
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
