namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix-out answer: paystatus "processed" once paid out, the balance left, the payment info
    /// shown as a QR code and a message for the status.
    /// </summary>
    public class PixOutAnswer
    {
        public string paystatus;
        public long balance;
        public string payInfo;
        public string message;
    }
}
