using System;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// One play the game asks the server for. requestedTicketId is null unless a given ticket is
    /// asked for; ticketId is the ticket the answer played, -1 until then.
    /// </summary>
    public class PlayTicketData
    {
        public string game;
        public string gameId;
        public int gameCode;
        public int wager;
        public Guid guid;
        public bool local;
        public int? requestedTicketId;
        public int ticketId;
    }
}
