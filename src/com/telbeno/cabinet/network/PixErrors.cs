namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Error codes of the Pix server's answers.
    /// </summary>
    public enum PixErrors
    {
        NO_ERROR = 0
    }
}
