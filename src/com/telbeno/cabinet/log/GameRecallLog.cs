/*
 * Stores one game play for recall. Identifiers, the game and whether it was local are copied from
 * a play ticket. The wager and the balances before and after are given by the caller, along with
 * the start time.
 */
using System;

namespace com.telbeno.cabinet.log
{

public class GameRecallLog
{
    public Guid gameplayId;
    public string gameId;
	public string game;
	public bool local;
	public int ticketId;

	public int wager;
	public int preBalance;
	public int postBalance;

	public DateTime beginGamePlay;

	public GameRecallLog () { }

	public GameRecallLog (network.PlayTicketData currentPlay, long beginGamePlay, int preBalance, int wager, int postBalance) {
		this.gameplayId = currentPlay.guid;
		this.gameId = currentPlay.gameId;
		this.game = currentPlay.game;
		this.local = currentPlay.local;
		this.ticketId = currentPlay.ticketId;
		this.wager = wager;
		this.preBalance = preBalance;
		this.postBalance = postBalance;
		// The start time arrives as Unix milliseconds. It is turned into a UTC DateTime and then
		// into local time, so a value of 0 becomes the epoch as shown in the machine's time zone.
		this.beginGamePlay = DateTimeOffset.FromUnixTimeMilliseconds(beginGamePlay).DateTime.ToLocalTime();
	}
}

}
