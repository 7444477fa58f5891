using com.telbeno.common.utils;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Body of the event log upload: the cabinet's serial number and its entries.
    /// </summary>
    public class GDLogs : Jsonable
    {
        public string serial_number;
        public GDLog[] logs;
    }
}
