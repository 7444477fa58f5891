namespace Games.RTR2._Scripts
{
    public static class RTR_Utils
    {
        /// <summary>
        /// True only for the four bags p20 to p23 (pink, red, blue and green). Every other symbol
        /// returns false.
        /// </summary>
        public static bool IsFirelinkSymbol(this SymbolType symbol)
        {
            if (
                symbol == RTR_GameController.GreenBag
                || symbol == RTR_GameController.RedBag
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
