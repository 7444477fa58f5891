// Stand-in for Quixant LibNvram's NvramComponent.NVRAMResultCode, the result codes of the NVRAM
// calls: the callers name a code with Enum.GetName.
namespace Quixant.LibNvram.NvramComponent
{
    public enum NVRAMResultCode
    {
        SUCCESS = 0,
        DEVICE_NOT_PRESENT = -1
    }
}
