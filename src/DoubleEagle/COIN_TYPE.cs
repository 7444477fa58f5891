namespace DoubleEagle
{
    /// <summary>
    /// Kinds of collector coins. The bonus orders PRIZE and LEVELUP coins; a pick is PICK when it
    /// carries a value and JUKEPOT when it carries none.
    /// </summary>
    public enum COIN_TYPE { PRIZE, LEVELUP, PICK, JUKEPOT }
}
