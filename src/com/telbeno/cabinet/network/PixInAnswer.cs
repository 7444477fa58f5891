namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix-in answer: paystatus "paid" once paid, the balance, and the polling interval and
    /// timeout in milliseconds; the first answer carries the payment link shown as a QR code and
    /// the lines to show with it, later ones a message for the status.
    /// </summary>
    public class PixInAnswer
    {
        public string paystatus;
        public long balance;
        public int interval;
        public int timeout;
        public string payLink;
        public MessageLines msg_line;
        public string message;

        public class MessageLines
        {
            public string[] messages;

            public string GetMessagesWithLineBreaks()
            {
                return messages == null ? "" : string.Join("\n", messages);
            }
        }
    }
}
