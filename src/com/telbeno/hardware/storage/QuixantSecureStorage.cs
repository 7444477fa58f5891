/*
 * Stores fixed slots directly in Quixant NVRAM. Slot i starts at byte i*256, and its block holds a
 * 32-byte hash, then a 2-byte length, then the data. initialize runs the shared one-time GPIO
 * setup, initializes NVRAM and logs its inventory, and then allocates a ring of read buffers. open
 * formats the storage when its first 32 bytes are all zero, then defers to the base class. Every
 * NVRAM call holds quixantGlobalLock, the same lock the GPIO port polling uses, so storage and IO
 * driver calls never overlap.
 */
using System;
using System.Linq;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.hardware.port;
using Quixant.LibNvram.NvramComponent;

namespace com.telbeno.hardware.storage
{
    public class QuixantSecureStorage : BaseSecureStorage
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(QuixantSecureStorage));

        /// <summary>
        /// There are 32 reusable buffers, handed out in rotation. The buffer given to one read
        /// comes back 32 reads later.
        /// </summary>
        private byte[][] tempBlockVector = new byte[32][];
        private int pos = 0;
        private byte[] emptyHash = new byte[32];

        public QuixantSecureStorage()
        {
        }


        public override Type configClass => typeof(object);


        public override void initialize(IOEventManager eventManager, object config)
        {
            base.initialize(eventManager, config);

            QuixantPortWrapper.initialize();
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                // Device setup and the inventory query run under the shared lock, after
                // QuixantPortWrapper.initialize has run its one-time GPIO setup.
                NVRAMDevice nvramInit = new NVRAMDevice();

                NVRAM.qxt_nvram_initEx(nvramInit);
                sNvramFullInventoryOut nvramInventoryOut = new sNvramFullInventoryOut();
                NVRAM.qxt_nvram_full_inventory(nvramInventoryOut);
                logger.DEBUG(LogCategory.HARDWARE, $"NVRAM chips:{nvramInventoryOut.memchips} size:{nvramInventoryOut.memsize} banks:{nvramInventoryOut.numberOfBanks}");
                NVRAM.qxt_nvram_set_opmode(33, 1);
            }

            // The buffers are allocated only here, so slot reads need initialize to have run
            // first.
            this.initializeBlockVector();
        }

        #region Base Secure Sotrage

        public override void open()
        {
            // Storage whose first 32 bytes are all zero is treated as never written, and it gets
            // initializeStorage before base.open runs.
            if (isClean())
            {
                logger.DEBUG(LogCategory.STORAGE, "Clean storage, initializing");
                this.initializeStorage();
            }

            base.open();


        }

        /////////////////////////////////
        protected override SlotInfo innerReadSlot(int slotIndex)
        {
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                SlotInfo info = this.slotPool.get();
                // Each read fetches a whole 1024-byte buffer from the slot offset. For example,
                // slot 3 reads NVRAM bytes 768 to 1791.
                uint offset = (uint) (slotIndex * 256);
                byte[] data = this.getNextBlockLengthVector();
                int result = NVRAM.qxt_nvram_readblock(offset, (uint) data.Length, data);
                if (NVRAMResult.IsError(result))
                {
                    string name = Enum.GetName(typeof(NVRAMResultCode), result);
                    throw new Exception($"Failed read slot {slotIndex} ({offset}): {name}");
                }

                // Block layout: bytes 0 to 31 hold the hash, bytes 32 and 33 the length, and the
                // data starts at byte 34.
                Array.Copy(data, 0, info.hash, 0, 32);
                Array.Copy(data, 32, info.length, 0, 2);

                int length = BitConverter.ToUInt16(info.length, 0);
                // Clamping keeps a corrupt stored length from copying more than a slot can hold. A
                // stored 0xFFFF copies only SLOT_SIZE-34 bytes.
                length = Math.Min(length, SLOT_SIZE - 34);

                info.Length = length;
                Array.Copy(data, 34, info.slot.rawData, 0, length);
                info.UpdateHash();
                return info;
            }
        }

        protected override void innerWriteSlot(int slotIndex, byte[] hash, byte[] rawData, int count)
        {
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                uint offset = (uint) (slotIndex * 256);
                // The block written is exactly 34+count bytes. For example, count 100 writes 134
                // bytes starting at slotIndex*256.
                byte[] blockData = new byte[34 + count];
                Array.Copy(hash, 0, blockData, 0, 32);
                // The length is stored with BitConverter and read back with ToUInt16, so the two
                // bytes round-trip any count up to 65535.
                Array.Copy(BitConverter.GetBytes((short) (count)), 0, blockData, 32, 2);
                Array.Copy(rawData, 0, blockData, 34, count);
                int result = NVRAM.qxt_nvram_writeblock(offset, (uint) blockData.Length, blockData);
                if (NVRAMResult.IsError(result))
                {
                    string name = Enum.GetName(typeof(NVRAMResultCode), result);
                    throw new Exception($"Failed write slot {slotIndex} ({offset}): {name}");
                }
            }
        }

        public override void clear()
        {
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                byte[] data = new byte[4];
                // Each pass writes 4 zero bytes at offset i, moving one byte at a time, so the
                // writes overlap. NVRAM from BACKUP_OFFSET onward is not touched. If any write
                // fails, the bytes already written stay zeroed.
                for (int i = 0; i < BACKUP_OFFSET - 4; i++)
                {
                    int result = NVRAM.qxt_nvram_writeblock((uint) (i), (uint) (data.Length), data);
                    if (NVRAMResult.IsError(result))
                    {
                        string name = Enum.GetName(typeof(NVRAMResultCode), result);
                        throw new Exception($"Failed clear ({i}): {name}");
                    }
                }
            }
        }
        #endregion


        ///////////////////////////////


        private bool isClean()
        {
            lock (QuixantPortWrapper.quixantGlobalLock)
            {
                byte[] sample = new byte[32];
                // The first 32 bytes are slot 0's hash, and all zeros there means the storage has
                // never been initialized.
                int result = NVRAM.qxt_nvram_readblock(0, (uint) sample.Length, sample);
                if (NVRAMResult.IsError(result))
                {
                    string name = Enum.GetName(typeof(NVRAMResultCode), result);
                    throw new Exception($"Failed check clear: {name}");
                }

                return sample.SequenceEqual(this.emptyHash);
            }
        }

        private byte[] getNextBlockLengthVector()
        {
            // pos wraps back to 0 after the 32nd buffer; for example, when pos is 31 it returns
            // buffer 31 and resets to 0. This method takes no lock itself and relies on
            // innerReadSlot holding quixantGlobalLock.
            byte[] result = this.tempBlockVector[this.pos++];
            if (pos == this.tempBlockVector.Length)
            {
                this.pos = 0;
            }

            return result;
        }

        private void initializeBlockVector()
        {
            for (int i = 0; i < this.tempBlockVector.Length; i++)
            {
                // 1024 bytes matches the read size innerReadSlot uses for every slot.
                this.tempBlockVector[i] = new byte[1024];
            }
        }
    }
}
