namespace com.telbeno.common.model
{
	/// <summary>
	/// Values match TicketType member for member: CASHOUT 0, JACKPOT 1.
	/// </summary>
	public enum TicketLayout: uint
	{
        CASHOUT = 0,
        JACKPOT = 1
	}
}
