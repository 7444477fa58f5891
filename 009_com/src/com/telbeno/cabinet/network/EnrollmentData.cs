namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Body of the enroll request: the cabinet's identity, its status and a meter snapshot.
    /// </summary>
    public class EnrollmentData
    {
        public string serial_number;
        public string alias;
        public CabinetStatusAnswer status;
        public CabinetMeterAnswer meters;
    }
}
