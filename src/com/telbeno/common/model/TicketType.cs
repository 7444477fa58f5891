/*
 * Ticket kinds stored as uint; CASHOUT is 0, the default.
 */
namespace com.telbeno.common.model
{
	public enum TicketType : uint
	{
		CASHOUT = 0,
		JACKPOT = 1,
		WITHDRAWAL = 2
	}
}
