namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Server's record of an inserted voucher; amount is its value in cents.
    /// </summary>
    public class VoucherRecordAnswer
    {
        public int amount;
    }
}
