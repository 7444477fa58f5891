namespace com.telbeno.hardware.billacceptor
{
  /// <summary>
  /// Byte-backed. NO_VALID_DATA is 0, so a default value means no valid data.
  /// </summary>
  internal enum BarcodeDataStatus : byte
  {
    NO_VALID_DATA,   // Do not have valid data to return from a real ticket
    TICKET_IN_ESCROW, // Ticket is in escrow, not stacked yet
    TICKET_STACKED,  // Ticket has been stacked
    TICKET_REJECTED // Ticket was rejected, returned to the customer
  }
}
