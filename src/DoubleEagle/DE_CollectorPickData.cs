/*
 * Holds the prize value of one collector pick, which can be split into a smaller part that LevelUp
 * doubles back up toward the full total.
 */
namespace DoubleEagle
{
    public class DE_CollectorPickData
    {
        private int totalPickValue;
        private int splitedValue;
        
        private COIN_TYPE type;
        private bool hasSplitedValue;

        /// <summary>
        /// With a total of 100 and levelUpCount 2 the split is 100/2/2 = 25, and LevelUp then gives
        /// 50 and then 100, at which point Value returns the total again.
        /// </summary>
        public int Value => hasSplitedValue ? splitedValue : totalPickValue;

        public COIN_TYPE PickType => type;
        
        public void LevelUp()
        {
            // A split that integer division has brought to 0 restarts at 1. For example, a total
            // of 3 with two halvings gives 0, and LevelUp then gives 1, 2, and 4, which is capped
            // to 3.
            splitedValue = splitedValue < totalPickValue ? (splitedValue > 0 ? splitedValue * 2 : 1) : totalPickValue;

            if (splitedValue >= totalPickValue)
            {
                splitedValue = totalPickValue;
                hasSplitedValue = false;
            }
        }
        
        public DE_CollectorPickData(int value, int levelUpCount = 0)
        {
            totalPickValue = value;
            // A total of zero or less makes the pick a JUKEPOT rather than a PICK.
            type = totalPickValue > 0 ? COIN_TYPE.PICK : COIN_TYPE.JUKEPOT;
            hasSplitedValue = false;

            if (levelUpCount > 0)
            {
                splitedValue = totalPickValue;
                
                for (int i = 0; i < levelUpCount; i++)
                {
                    splitedValue /= 2;
                }

                hasSplitedValue = true;
            }
        }
    }
}
