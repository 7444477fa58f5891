namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix withdraw answer: the texts of the withdraw screen and its buttons.
    /// </summary>
    public class PixWithdrawAnswer
    {
        public string title;
        public string subtitle;
        public string[] messages;
        public PixWithdrawButton[] bntname;

        public string GetMessagesWithLineBreaks()
        {
            return messages == null ? "" : string.Join("\n", messages);
        }

        public class PixWithdrawButton
        {
            public string title;
            public string qrcodelink;
        }
    }
}
