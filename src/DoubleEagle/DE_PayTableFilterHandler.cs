/*
 * Narrows a paytable list to the entries whose FormId contains the filter string, using ordinal,
 * case-sensitive matching.
 */
namespace DoubleEagle
{
    public class DE_PaytableFilterHandler : DE_PaytableFilterHandlerBase<PaytableValues>
    {
        public DE_PaytableFilterHandler(string formIDFilter) : base(formIDFilter)
        {
        }

        protected override bool PaytableValidation(PaytableValues paytable)
        {
            return paytable.FormId.Contains(formIDFilter);
        }
    }
}
