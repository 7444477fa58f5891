namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Play totals of a meter snapshot, with the totals of each game.
    /// </summary>
    public class GameMasterMeter
    {
        public long countGamesPlayed;
        public long valueGamesPlayed;
        public long countGamesWon;
        public long valueGamesWon;
        public GameMeter[] gameMeters;
    }
}
