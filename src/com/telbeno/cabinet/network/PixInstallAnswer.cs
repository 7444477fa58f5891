namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix install answer: status "0" on success, with the terminal id and the QR code to show.
    /// </summary>
    public class PixInstallAnswer
    {
        public string status;
        public string message;
        public string terminalID;
        public string qrCodeUrl;
    }
}
