namespace com.telbeno.common.model
{
	/// <summary>
	/// Values match TicketType member for member: CASHOUT 0, JACKPOT 1.
	/// </summary>
	public enum TicketLayout: uint
	{
        CASHOUT = 0,
        JACKPOT = 1,
        /// <summary>
        /// The full-paper ticket, batch id 1 of the printer's layout (the test ticket's), that
        /// cashout and jackpot tickets print on.
        /// </summary>
        FULL_PAPER = 0
	}
}
