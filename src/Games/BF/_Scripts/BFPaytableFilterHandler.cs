/*
 * Keeps PaytableValues entries whose FormId contains the filter string, using string.Contains's
 * ordinal, case-sensitive match.
 */
namespace Games.BF._Scripts
{
    public class BFPaytableFilterHandler : BFPaytableFilterHandlerBase<PaytableValues>
    {
        public BFPaytableFilterHandler(string formIDFilter) : base(formIDFilter)
        {
        }

        protected override bool PaytableValidation(PaytableValues paytable)
        {
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
