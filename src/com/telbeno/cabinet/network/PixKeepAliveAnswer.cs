namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix keep-alive answer: status "ativo" while the terminal is active, and its balance.
    /// </summary>
    public class PixKeepAliveAnswer
    {
        public string status;
        public long balance;
    }
}
