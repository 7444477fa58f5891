namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix-in answer: paystatus "paid" once paid, the balance, and the polling interval and
    /// timeout in milliseconds.
    /// </summary>
    public class PixInAnswer
    {
        public string paystatus;
        public long balance;
        public int interval;
        public int timeout;
    }
}
