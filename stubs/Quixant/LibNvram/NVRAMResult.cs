// Stand-in for Quixant LibNvram's NvramComponent.NVRAMResult: tells an error result from success.
namespace Quixant.LibNvram.NvramComponent
{
    public static class NVRAMResult
    {
        public static bool IsError(int result)
        {
            return result != (int) NVRAMResultCode.SUCCESS;
        }
    }
}
