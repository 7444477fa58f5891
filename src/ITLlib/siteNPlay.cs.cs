/*
 * Lists the states of a port and the outcomes of SSP packet exchanges.
 */
namespace ITLlib
{
	public enum PORT_STATUS
	{
		PORT_CLOSED,
		PORT_OPEN,
		PORT_ERROR,
		SSP_REPLY_OK,
		SSP_PACKET_ERROR,
		SSP_CMD_TIMEOUT,
		SSP_PACKET_ERROR_CRC_FAIL,
		SSP_PACKET_ERROR_ENC_COUNT
	}
}
