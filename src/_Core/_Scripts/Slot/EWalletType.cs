namespace _Core._Scripts.Slot
{
    /// <summary>
    /// Index of a wallet in the balances the server sends with a ticket; the credit balance is the
    /// second entry, as the games' controllers read it (balances[1]).
    /// </summary>
    public enum EWalletType
    {
        Credit = 1
    }
}
