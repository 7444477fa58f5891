namespace com.telbeno.cabinet.network {
    /// <summary>
    /// Session state for one cabinet, keyed by its serial number.
    /// </summary>
    public class CabinetSessionAnswer {
        public string serial_number;
        public int credit_meter;
        public int id_session;
        public int jackpot_lock;
    }
    
}
