namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Body of the activate request: the cabinet's status and the message types it listens for.
    /// </summary>
    public class ActivateData
    {
        public CabinetStatusAnswer status;
        public string[] messages;

        public ActivateData(CabinetStatusAnswer status, string[] messages)
        {
            this.status = status;
            this.messages = messages;
        }
    }
}
