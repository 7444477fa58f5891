/*
 * Provides the byte-addressed storage contract over Quixant NVRAM, one byte per driver call. read
 * and write loop over each address, and the first error stops the loop and is rethrown as
 * StorageProviderException naming the failing address. initialize runs the shared one-time GPIO
 * setup, then initializes NVRAM and logs its inventory. close does nothing. A store counts as
 * clean when its first 32 bytes are zero.
 */
using System;
using System.Linq;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.hardware.port;
using Quixant.LibNvram.NvramComponent;

namespace com.telbeno.hardware.storage
{
    public class QuixantStorageProvider : IStorageProvider
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(QuixantStorageProvider));

        /// <summary>
        /// 0x00400000 is 4,194,304 bytes, and clear covers two banks, 8,388,608 bytes.
        /// </summary>
        public static int BANK_SIZE = 0x00400000; // 4MB Memory Bank Size
        private byte[] emptyHash = new byte[32];

        public QuixantStorageProvider()
        {
        }


        public void initialize(ByteSecureStorage.ByteStorageConfig config)
        {
            QuixantPortWrapper.initialize();
            NVRAMDevice nvramInit = new NVRAMDevice();

            NVRAM.qxt_nvram_initEx(nvramInit);
            sNvramFullInventoryOut nvramInventoryOut = new sNvramFullInventoryOut();
            NVRAM.qxt_nvram_full_inventory(nvramInventoryOut);
            logger.DEBUG(LogCategory.HARDWARE, $"NVRAM chips:{nvramInventoryOut.memchips} size:{nvramInventoryOut.memsize} banks:{nvramInventoryOut.numberOfBanks}");
            NVRAM.qxt_nvram_set_opmode(33, 1);
        }
        
        public void clear()
        {
            // Allocates the full 8 MB of zeros and writes it one byte per driver call. If a write
            // fails partway, the bytes before it stay zeroed.
            byte[] data = new byte[BANK_SIZE * 2];
            this.write(0, data);
        }

        public void close()
        {
           
        }

        public bool isClean()
        {
            return this.read(0, 32).SequenceEqual(this.emptyHash);
        }

        public byte[] read(int offset, int count)
        {
            byte[] data = new byte[count];
            return read(offset, count, data);
        }


        public byte[] read(int offset, int count, byte[] buffer)
        { 
            try
            {
                            
                byte[] data = buffer;
                // The caller's buffer is used only when it holds count bytes, so callers must use
                // the returned array.
                if (data == null || data.Length < count)
                {
                    data = new byte[count];
                }

                byte resultData = 0;
                for (int i = 0; i < count; i++)
                {
                    int result = NVRAM.qxt_nvram_readbyte((uint)(offset + i), ref resultData);
                    if (NVRAMResult.IsError(result))
                    {
                        string name = Enum.GetName(typeof(NVRAMResultCode), result);
                        // Gives both the requested start and the failing address; for example,
                        // offset 100 failing at i=5 reports "(105)".
                        throw new Exception($"Failed read offset {offset} ({offset+i}): {name}");
                    }
                    
                    data[i] = resultData;
                }
                
                return data;
            
            }
            catch (Exception e)
            {
                // This also catches the exception thrown just above, so its text ends up inside
                // the wrapped message.
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }

        public void write(int offset, byte[] data)
        {
            writeRange(offset, data, data.Length);
        }

        public void writeRange(int offset, byte[] data, int count)
        {
            try
            {
                // Writes data[0..count) starting at offset. A count larger than data.Length throws
                // after the earlier bytes are already written.
                for (int i = 0; i < count; i++)
                {
                    int result = NVRAM.qxt_nvram_writebyte((uint)(offset + i), data[i]);
                    if (NVRAMResult.IsError(result))
                    {
                        string name = Enum.GetName(typeof(NVRAMResultCode), result);
                        throw new Exception($"Failed write offset {offset} ({offset+i}): {name}");
                    }
                }
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
    }
}
