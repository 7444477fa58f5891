namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix balance answer; balance is in cents.
    /// </summary>
    public class PixGetBalanceAnswer
    {
        public int balance;
    }
}
