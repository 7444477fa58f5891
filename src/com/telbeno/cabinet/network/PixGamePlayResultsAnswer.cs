/*
 * Data holder for a pix play reply; gameplayResultAnswer is kept as a plain string.
 */
namespace com.telbeno.cabinet.network {
    public class PixGamePlayResultsAnswer {
        public string ticketID;
        public string message;
        public int[] pixBalance;
        public string gameplayResultAnswer;
    }
    
}
