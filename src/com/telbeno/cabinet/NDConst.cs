namespace com.telbeno.cabinet
{
    /// <summary>
    /// Constants of the site-server protocol.
    /// </summary>
    public static class NDConst
    {
        /// <summary>
        /// Why a meter snapshot is sent; the name goes to the server as CabinetMeterAnswer.reason.
        /// </summary>
        public enum MeterReason
        {
            ENROLLED,
            DROP,
            STACKER_REMOVED,
            DAILY,
            DEMAND,
            OPERATOR
        }
    }
}
