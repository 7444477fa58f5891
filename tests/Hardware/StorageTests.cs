/*
 * Tests ByteSecureStorage over its file-based and memory-mapped providers. A value is written into
 * a new folder, the storage is detached, and a second instance opened on the same folder must read
 * it back. The corruption tests overwrite a byte of secure_storage.bin in the first copy, the
 * backup copy, or both: with one copy spoiled the value still reads back and the storage is not
 * flagged corrupted, and with both spoiled the read throws SecurityException.
 */
using System.IO;
using com.telbeno.common.io;
using com.telbeno.common.meters;
using com.telbeno.common.storage;
using com.telbeno.hardware.storage;
using Xunit;

namespace Program.Tests.Hardware
{
    public class StorageTests
    {
        const string FILE_PROVIDER = "com.telbeno.hardware.storage.FileBasedStorageProvider";
        // The first key takes slot 5; its backup copy lies 4 MB further on.
        const int SLOT = 5 * 1024, BACKUP = (5 + 4096) * 1024;

        /// <summary>
        /// Each call makes a new instance, initializes it with the folder and the provider's full
        /// class name, and then opens it.
        /// </summary>
        static ByteSecureStorage open(string folder, string provider = FILE_PROVIDER)
        {
            var storage = new ByteSecureStorage();
            storage.initialize(new IOEventManager(), new ByteSecureStorage.ByteStorageConfig { directory = folder, storageProvider = provider });
            storage.open();
            return storage;
        }

        /// <summary>
        /// Writes credits of 1234 under the cabinet scope in a new folder, detaches the storage,
        /// and returns the folder so a later open can read the same file.
        /// </summary>
        static string written(string provider = FILE_PROVIDER)
        {
            Assert.NotNull(TestSupport.LogFolder);
            var folder = TestSupport.NewFolder();
            var storage = open(folder, provider);
            storage.set("cabinet", SecureStorageKey.CREDITS, 1234L);
            storage.detach();
            return folder;
        }

        static void corrupt(string folder, int offset)
        {
            // FileShare.ReadWrite lets this stream open the file even while another handle on it
            // is still open.
            using (var file = new FileStream(Path.Combine(folder, "secure_storage.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Seeks 34 bytes past the start of the given copy and writes '9' there, changing
                // one byte of that copy.
                file.Seek(offset + 34, SeekOrigin.Begin);
                file.WriteByte((byte) '9');
            }
        }

        [Theory]
        [InlineData(FILE_PROVIDER)]
        [InlineData("com.telbeno.hardware.storage.MemoryMappedFileStorageProvider")]
        public void ValueWrittenIsReadBackAfterReopening(string provider)
        {
            var storage = open(written(provider), provider);
            Assert.Equal(1234L, storage.get<long>("cabinet", SecureStorageKey.CREDITS));
            storage.detach();
        }

        [Fact]
        public void CorruptedCopyIsDetectedAndRestoredFromTheOther()
        {
            var folder = written();
            corrupt(folder, SLOT);
            var storage = open(folder);
            Assert.Equal(1234L, storage.get<long>("cabinet", SecureStorageKey.CREDITS));
            Assert.False(storage.isCorrupted());
            storage.detach();
        }

        [Fact]
        public void BothCopiesCorruptedThrows()
        {
            var folder = written();
            corrupt(folder, SLOT);
            corrupt(folder, BACKUP);
            // Both the open and the read run inside the lambda, so the exception may come from
            // either of them.
            Assert.Throws<SecurityException>(() => open(folder).get<long>("cabinet", SecureStorageKey.CREDITS));
        }
    }
}
