namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Pix server's authentication answer. error is PixErrors.NO_ERROR on success; keepinterval is
    /// the keep-alive period in milliseconds.
    /// </summary>
    public class PixAuthAnswer
    {
        public int error;
        public string token;
        public int keepinterval;
    }
}
