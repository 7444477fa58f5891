/// <summary>
/// Popup variant whose cash setter ignores the cash string it receives.
/// </summary>
public class WFD_Firedragon_PrizePopup : AbstractPopup
{
    protected override void SetCashValue(string cash)
    {
    }
}
