/*
 * Holds a game-play result and a trimmed GamePlaySummary copied from it. The summary keeps the
 * ids, balances and jackpot flag but drops the ticket JSON, keeping only the ticket id read from
 * it.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace com.telbeno.cabinet.network {
    public class GamePlayResultsAnswer {
        
        /// <summary>
        /// The enum values 0, 1 and 2 match the three slots of balance: before play, mid-play and
        /// final.
        /// </summary>
        public enum balanceFieds { PRIOR_TO_PLAY, MIDDLE_OF_PLAY, FINAL }
        
        public int[] balance { get; set; } = new int[3];
        public JsonNode ticket;
        public int id_site;
        public int id_game_instance;
        public int id_game_deck;
        public int id_game_ticket;
        public string game_id;
        public string ticket_serial;  
        public int sample_id;
        public int print_jackpot_ticket;
        
        /// <summary>
        /// Derived from print_jackpot_ticket, where any nonzero value counts, and left out of JSON
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public bool Jackpot => print_jackpot_ticket != 0;
    }

    public class GamePlaySummary
    {
        public int[] balance = new int[3];
        public int id_site;
        public int id_game_instance;
        public int id_game_deck;
        public int id_game_ticket;
        public string game_id;
        public string ticket_serial;
        public int sample_id;
        public int print_jackpot_ticket;

        public GamePlaySummary()
        { }
        public GamePlaySummary(GamePlayResultsAnswer gamePlayResultsAnswer)
        {
            this.id_site = gamePlayResultsAnswer.id_site;
            this.id_game_instance = gamePlayResultsAnswer.id_game_instance;
            this.id_game_deck = gamePlayResultsAnswer.id_game_deck;
            this.id_game_ticket = gamePlayResultsAnswer.id_game_ticket;
            this.game_id = gamePlayResultsAnswer.game_id;
            this.ticket_serial = gamePlayResultsAnswer.ticket_serial;
            this.sample_id = gamePlayResultsAnswer.sample_id;
            
            this.print_jackpot_ticket = gamePlayResultsAnswer.print_jackpot_ticket;


            // Assigns the same array instance, so a later change to either object's balance shows
            // in both.
            this.balance = gamePlayResultsAnswer.balance;

            // metadata
            JsonNode jticket = gamePlayResultsAnswer.ticket;
            // Expects ticket to hold a nested ticket.id number; if ticket or either level is
            // missing, this throws and the constructor fails.
            ticket_id = (int)jticket["ticket"]["id"];
        }

        public int ticket_id;

        [JsonIgnore] public bool Jackpot => print_jackpot_ticket != 0;
    }
}
