namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix-out answer: paystatus "processed" once paid out, and the balance left.
    /// </summary>
    public class PixOutAnswer
    {
        public string paystatus;
        public long balance;
    }
}
