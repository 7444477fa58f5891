namespace Games.RTR2._Scripts
{
    public static class RTR_Utils
    {
        /// <summary>
        /// True only for the green, gold, pink and light blue (p23, GOLD_BAG, p20 and p22) bags.
        /// Every other symbol returns false.
        /// </summary>
        public static bool IsFirelinkSymbol(this SymbolType symbol)
        {
            if (
                symbol == RTR_GameController.GreenBag
                || symbol == SymbolType.GOLD_BAG
                || symbol == RTR_GameController.PinkBag
                || symbol == RTR_GameController.BlueBag
            )
            {
                return true;
            }
            return false;
        }
    }
}
