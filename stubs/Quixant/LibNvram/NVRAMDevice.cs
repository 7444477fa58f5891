// Stand-in for Quixant LibNvram's NvramComponent.NVRAMDevice, the device record handed to
// qxt_nvram_initEx. The callers only create it.
namespace Quixant.LibNvram.NvramComponent
{
    public class NVRAMDevice
    {
    }
}
