/*
 * Awards popup that writes the value into its fixed format text, replacing the base SetValue.
 */
namespace DoubleEagle
{
    public class DE_PopupAwardsExtendedPlays : DE_PopupValueBase
    {
        private string introPopupText = "\r\n{0} JOGADAS";

        public override void SetValue(int value)
        {
            valueText.text = string.Format(introPopupText, value);
        }
    }
}
