/*
 * Backs the secure slot store with an IStorageProvider, laying slot n out at byte n*1024 as a
 * 32-byte hash, a 2-byte length and the data. The provider type is named in the config and created
 * by reflection during initialize. open writes the initial system slots to a provider that reports
 * itself clean before the base class checks the version.
 */
using System;
using System.Runtime.CompilerServices;
using com.telbeno.common.hal;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.io;
using com.telbeno.common.storage;
using System.Security.Cryptography;

namespace com.telbeno.hardware.storage
{
    public partial class ByteSecureStorage : BaseSecureStorage
    {
        private static ILog logger = LoggerFactory.getLogger(typeof(ByteSecureStorage));

        ByteStorageConfig config;
        public IStorageProvider provider;

        public override Type configClass
        {
            get
            {
                return typeof(ByteSecureStorage.ByteStorageConfig);
            }
        }

        public class ByteStorageConfig
        {
            public string directory;
            public string storageProvider = "";
        }

        public override void initialize(IOEventManager eventManager, object config)
        {
            base.initialize(eventManager, config);
            this.eventManager = eventManager;
            this.config = (ByteStorageConfig)config;
            // Type.GetType returns null for a name it cannot resolve, and Activator.CreateInstance
            // then throws, so initialize fails.
            var providerType = Type.GetType(this.config.storageProvider);
            var newProvider = (IStorageProvider)Activator.CreateInstance(providerType);
            newProvider.initialize(this.config);
            provider = newProvider;
        }

        public override void open()
        {

            // An empty provider gets its system slots written first, so the base version check
            // that follows passes.
            if (provider.isClean())
            {
                logger.DEBUG(LogCategory.HAL, "Clean storage, initializing");
                initializeStorage();
            }

            base.open();
        }

        /// <summary>
        /// Fills a pooled entry from storage. The stored hash stays as read, while UpdateHash
        /// recomputes the hash over the data, so isOK reveals damage. The caller must recycle the
        /// entry.
        /// </summary>
        protected override BaseSecureStorage.SlotInfo innerReadSlot(int slotIndex)
        {
            SlotInfo info = slotPool.get();
            int posInFile = slotIndex * SLOT_SIZE;

            provider.read(posInFile, 32, info.slot.hash);
            int size = BitConverter.ToUInt16(provider.read(posInFile + 32, 2, info.length), 0);
            // A damaged length field is clamped to at most 990, so the read never runs past the
            // slot into the next one.
            size = Math.Min(size, SLOT_SIZE - 34);
            info.Length = size;
            provider.read(posInFile + 34, size, info.slot.rawData);

            info.UpdateHash();

            return info;
        }

        protected override void innerWriteSlot(int slotIndex, byte[] hash, byte[] rawData, int count)
        {
            int posInFile = slotIndex * SLOT_SIZE;

            provider.write(posInFile, hash);
            // The length is written as a 16-bit value, which is enough for the 990-byte limit that
            // writeSlot enforces.
            provider.write(posInFile + 32, extractLengthBytes((short)count));
            provider.writeRange(posInFile + 34, rawData, count);
        }

        /// <summary>
        /// The 2-byte slot length in BitConverter byte order, as innerReadSlot reads it back.
        /// </summary>
        private static byte[] extractLengthBytes(short length)
        {
            return BitConverter.GetBytes(length);
        }

        public override void clear()
        {
            provider.clear();
        }

        public void reset()
        {
        }

        /// <summary>
        /// Closes the provider and logs any error from closing instead of throwing, so the base
        /// detach still runs.
        /// </summary>
        public override void detach(bool waitForDispose = false)
        {
            try
            {
                if (provider != null)
                {
                    provider.close();
                }
            }
            catch (Exception exc)
            {
                logger.EXCEPTION(LogCategory.HAL, exc);
            }
            base.detach(waitForDispose);
        }
    }
}
