// Stand-in for ITL's SSP library (ITLlib): the encryption key of an SSP link, a fixed part and the
// part negotiated with the device.
namespace ITLlib
{
	public class SSP_FULL_KEY
	{
		public ulong FixedKey;
		public ulong VariableKey;
	}
}
