// Stand-in for ITL's SSP library (ITLlib): the record of the packets of the last SSP exchange.
// Nothing is exchanged here, so it stays empty.
namespace ITLlib
{
	public class SSP_COMMAND_INFO
	{
	}
}
