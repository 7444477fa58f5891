namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Body of the printed-voucher confirmation. printed is Unix milliseconds.
    /// </summary>
    public class PrintVoucherData
    {
        public long barcode;
        public int amount;
        public long printed;
    }
}
