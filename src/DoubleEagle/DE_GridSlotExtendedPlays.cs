/*
 * Grid slot that turns symbol rendering back on after either base appear path, so the symbol
 * renders once it appears.
 */
namespace DoubleEagle
{
    public class DE_GridSlotExtendedPlays : DE_GridSlotBase
    {
        public override void Appear(bool immediate = false)
        {
            base.Appear(immediate);

            this.SlotSymbol.renderEnabled = true;
        }

        public override void AppearRaw()
        {
            base.AppearRaw();

            this.SlotSymbol.renderEnabled = true;
        }
    }
}
