/*
 * Provides byte-addressed storage backed by the file secure_storage.bin in the configured
 * directory, through one FileStream opened with WriteThrough. initialize creates the directory,
 * and the file if it is missing, then keeps the stream open until close. Each read and write seeks
 * to an absolute offset first, because the stream position is shared state between calls. Every
 * failure is rethrown as StorageProviderException. A store counts as clean when its first 32 bytes
 * are all zero.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using com.telbeno.common.io;

namespace com.telbeno.hardware.storage
{
    // Based On Mmf based solution, without using views
    public class FileBasedStorageProvider : IStorageProvider
    {
        public string filename;
        private FileStream fileStream;

        public FileBasedStorageProvider()
        {
        }

        public void initialize(ByteSecureStorage.ByteStorageConfig config)
        {

            try
            {
                // Create Directory if Needed
                Directory.CreateDirectory(config.directory);
            
                // Initialize size if Missing
                this.filename = Path.Combine(config.directory, "secure_storage.bin");
                // An existing file is kept as it is, whatever its size. Only a new file is
                // extended to 0x800000 bytes (8,388,608), and the added bytes are zero.
                if (!File.Exists(this.filename))
                {
                    using (var fs = new FileStream(this.filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.WriteThrough))
                    {
                        fs.SetLength(0x800000);
                    }
                }

                // Open and handle reference
                this.fileStream = new FileStream(this.filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.WriteThrough);
            }
            catch (Exception e)
            {
                // The original exception object is replaced, and only its message and stack trace
                // text survive in the new message.
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
        public void close()
        {
            try
            {
                this.fileStream.Close();
                // After close, any further call hits the null stream. That includes a second
                // close, which surfaces as StorageProviderException.
                this.fileStream = null;
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
        public void clear()
        {
            try
            {
                fileStream.Seek(0, SeekOrigin.Begin);
                // Zeroes exactly 0x800000 bytes through the 4096-byte stream buffer. Bytes past
                // that length in a larger file are left as they are.
                for (int i = 0; i < 0x800000; i++)
                {
                    fileStream.WriteByte(0);
                }
                // Flush(true) also flushes operating-system buffers to disk before clear returns.
                this.fileStream.Flush(true);
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
        public bool isClean()
        {
            // Reads past the end come back as zeros, so a file shorter than 32 bytes also counts
            // as clean.
            return read(0, 32).SequenceEqual(new byte[32]);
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
                // The caller's buffer is used only if it holds count bytes; otherwise a new array
                // is returned, so callers must use the return value.
                if (data == null || data.Length < count)
                {
                    data = new byte[count];
                }

                fileStream.Seek(offset, SeekOrigin.Begin);
                int total = 0, n;
                // Read may return fewer bytes than asked, so the loop continues until count is
                // reached or Read returns 0 at end of file. For example, with a 10-byte file,
                // offset 4 and count 8, it reads 6 bytes and then clears indexes 6 and 7.
                while (total < count && (n = fileStream.Read(data, total, count - total)) > 0)
                {
                    total += n;
                }
                // Bytes beyond the end of the file read as zero.
                Array.Clear(data, total, count - total);
                return data;
            }
            catch (Exception e)
            {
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
                fileStream.Seek(offset, SeekOrigin.Begin);
                // Writing past the current end makes the file longer.
                fileStream.Write(data, 0, count);
                // Flushing after every write means the data is on disk when writeRange returns.
                this.fileStream.Flush(true);
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
    }    
}
