// Stand-in for ITL's SSP library (ITLlib): the values of the SSP key exchange, the host's
// generator, modulus, random and inter key, the device's inter key and the key it gives.
namespace ITLlib
{
	public class SSP_KEYS
	{
		public ulong Generator;
		public ulong Modulus;
		public ulong HostRandom;
		public ulong HostInter;
		public ulong SlaveInterKey;
		public ulong KeyHost;
	}
}
