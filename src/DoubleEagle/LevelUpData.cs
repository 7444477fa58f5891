using System;

namespace Games.DE._Scripts
{
    /// <summary>
    /// One row of the collector's level-up table: a win between minBetScaleValue and
    /// maxBetScaleValue times the wager (both inclusive) allows up to maxLevelUpValue level-up
    /// coins.
    /// </summary>
    [Serializable]
    public class LevelUpData
    {
        public int minBetScaleValue;
        public int maxBetScaleValue;
        public int maxLevelUpValue;
    }
}
