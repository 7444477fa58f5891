// Stand-in for ITL's SSP library (ITLlib): the SSP link to a validator on a serial port. No
// validator is present here, so no port opens and no command gets an answer; the key exchange the
// host does on its own side is done for real.
using System;

namespace ITLlib
{
	public class SSPComms
	{
		private readonly Random random = new Random();

		public bool OpenSSPComPort(SSP_COMMAND cmd)
		{
			cmd.ResponseStatus = PORT_STATUS.PORT_ERROR;
			return false;
		}

		public void CloseComPort()
		{
		}

		public bool SSPSendCommand(SSP_COMMAND cmd, SSP_COMMAND_INFO info)
		{
			cmd.ResponseDataLength = 0;
			cmd.ResponseStatus = PORT_STATUS.PORT_CLOSED;
			return false;
		}

		/// <summary>
		/// Picks two primes as generator and modulus and a random, and gives the host's inter key,
		/// generator ^ random mod modulus.
		/// </summary>
		public bool InitiateSSPHostKeys(SSP_KEYS keys, SSP_COMMAND cmd)
		{
			ulong a = randomPrime(), b = randomPrime();
			keys.Generator = Math.Min(a, b);
			keys.Modulus = Math.Max(a, b);
			keys.HostRandom = (ulong) random.Next(1, int.MaxValue);
			keys.HostInter = powMod(keys.Generator, keys.HostRandom, keys.Modulus);
			return true;
		}

		/// <summary>
		/// The shared key: the device's inter key ^ the host's random mod modulus.
		/// </summary>
		public bool CreateSSPHostEncryptionKey(SSP_KEYS keys)
		{
			keys.KeyHost = powMod(keys.SlaveInterKey, keys.HostRandom, keys.Modulus);
			return true;
		}

		private ulong randomPrime()
		{
			ulong n = (ulong) random.Next(1 << 20, int.MaxValue) | 1;
			while (!isPrime(n))
			{
				n += 2;
			}
			return n;
		}

		private static bool isPrime(ulong n)
		{
			for (ulong d = 3; d * d <= n; d += 2)
			{
				if (n % d == 0) return false;
			}
			return true;
		}

		private static ulong powMod(ulong b, ulong e, ulong m)
		{
			ulong result = 1;
			b %= m;
			while (e > 0)
			{
				if ((e & 1) == 1) result = result * b % m;
				b = b * b % m;
				e >>= 1;
			}
			return result;
		}
	}
}
