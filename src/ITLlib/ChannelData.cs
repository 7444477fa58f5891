// Stand-in for ITL's SSP library (ITLlib): what a validator reports of one note channel, its
// number, value, currency code, level and whether it recycles.
namespace ITLlib
{
	public class ChannelData
	{
		public byte Channel;
		public int Value;
		public char[] Currency = new char[3];
		public int Level;
		public bool Recycling;
	}
}
