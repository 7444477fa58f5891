using com.telbeno.common.utils;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Body of the enroll request: the cabinet's identity, how it was enrolled, its status and a
    /// meter snapshot.
    /// </summary>
    public class EnrollmentData : Jsonable
    {
        public string serial_number;
        public string alias;
        /// <summary>An EnrollModeType value.</summary>
        public int enroll_mode;
        public CabinetStatusAnswer status;
        public CabinetMeterAnswer meters;
    }
}
