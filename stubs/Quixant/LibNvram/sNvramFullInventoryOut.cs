// Stand-in for Quixant LibNvram's NvramComponent.sNvramFullInventoryOut, the NVRAM inventory that
// qxt_nvram_full_inventory fills: chips, size and banks (all 0 when no board is present).
namespace Quixant.LibNvram.NvramComponent
{
    public class sNvramFullInventoryOut
    {
        public uint memchips;
        public uint memsize;
        public uint numberOfBanks;
    }
}
