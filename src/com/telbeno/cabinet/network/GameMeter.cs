namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Play totals of one game of a meter snapshot.
    /// </summary>
    public class GameMeter
    {
        public string gameName;
        public string game_id;
        public long countGamesPlayed;
        public long valueGamesPlayed;
        public long countGamesWon;
        public long valueGamesWon;
    }
}
