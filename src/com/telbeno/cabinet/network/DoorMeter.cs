namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Door open and close counts of a meter snapshot.
    /// </summary>
    public class DoorMeter
    {
        public long bellyDoorClosed;
        public long mainDoorClosed;
        public long logicDoorClosed;
        public long CashboxDoorClosed;
        public long bellyDoorOpen;
        public long mainDoorOpen;
        public long logicDoorOpen;
        public long CashboxDoorOpen;
    }
}
