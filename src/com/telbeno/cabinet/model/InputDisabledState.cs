namespace com.telbeno.cabinet.model
{
/// <summary>
/// Input states
/// - need to be present to operate
/// - need to not be active before operation
/// </summary>
public class InputDisabledState
{
    /// <summary>
    /// Plain flags defaulting to false; this class neither sets nor checks them.
    /// </summary>
    public bool turnOffAttractLights;  						// for (ticket/voucher) play

    public bool gameDisablingBillAcceptor;					// for (ticket/voucher) play
}

}
