// Stand-in for ITL's SSP library (ITLlib): the command record of one SSP exchange, with the port
// settings, the command bytes sent and the response bytes received. It sits with PORT_STATUS in
// the part rather than in stubs/, as its ResponseStatus is the part's PORT_STATUS.
namespace ITLlib
{
	public class SSP_COMMAND
	{
		public string ComPort;
		public int BaudRate;
		public byte SSPAddress;
		public int Timeout;
		public byte RetryLevel;
		public bool EncryptionStatus;
		public SSP_FULL_KEY Key = new SSP_FULL_KEY();
		public byte[] CommandData = new byte[255];
		public byte CommandDataLength;
		public byte[] ResponseData = new byte[255];
		public byte ResponseDataLength;
		public PORT_STATUS ResponseStatus = PORT_STATUS.PORT_CLOSED;
	}
}
