/*
 * Lists the reasons a cabinet is disabled: codes 0 to 12 are explicit, NONE sits apart at
 * 0xFFFFFF, and the last four values count up from 0x1000000.
 */
namespace com.telbeno.cabinet
{
    public enum CabinetDisableReasonType
    {
        TERMINAL_DISABLED = 0,
        AUTHORIZATION_ERROR = 1,
        GENERIC_HTTP_ERROR = 2,
        OFFLINE_ERROR = 3,
        TICKETPRINTER_ERROR = 4,
        TILT_ERROR = 5,
        BILLACCEPTOR_ERROR = 6,
        LOCATION_NOT_OPEN_ERROR = 7,
        QUARTER_NOT_OPEN_ERROR = 8,
        DEVICE_NOT_ENROLLED = 9,
        GENERIC_SERVER_ERROR = 10,
        INVALID_DATA = 11,
        INVALID_VERSION = 12,
        NONE = 0xFFFFFF,
        PIX_CONNECTION_ERROR = 0x1000000,
        /// <summary>
        /// These take the implicit values 0x1000001, 0x1000002 and 0x1000003.
        /// </summary>
        PIX_SYNC_ERROR,
        CHECK_PASSWORD,
        MISSING_JACKPOT
    }
}
