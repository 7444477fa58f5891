/*
 * Provides the same storage contract over the same secure_storage.bin file, but maps it into
 * memory and reads and writes through one view accessor covering the first size bytes. initialize
 * must run first; it creates the file if missing, then opens the mapping and the view, and close
 * disposes both. Writes flush the view after each call. Also defines StorageProviderException,
 * which every provider here throws.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace com.telbeno.hardware.storage
{
    public class MemoryMappedFileStorageProvider : IStorageProvider
    {
        public string filename;
        private MemoryMappedFile mmf = null;    // Memory Mapped File Instance
        private MemoryMappedViewAccessor accessor = null;
        /// <summary>
        /// This one value sets the length of a new file, the span of the view and the range that
        /// clear zeroes.
        /// </summary>
        private long size = 0x800000;          // 8 MB Storage

        public MemoryMappedFileStorageProvider()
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
                if (!File.Exists(this.filename))
                {
                    using (var fs = new FileStream(this.filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        fs.SetLength(this.size);
                    }
                }
            
                // Open and handle reference
                this.mmf = MemoryMappedFile.CreateFromFile(this.filename, FileMode.Open, "secure_storage");
                
                // PartView
                this.accessor = mmf.CreateViewAccessor(0, this.size);
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
        public void close()
        {
            try
            {
                // The view is disposed before the map. The null-conditional calls let close run
                // before initialize, or run twice, without throwing.
                this.accessor?.Dispose();
                this.mmf?.Dispose();
                this.accessor = null;
                this.mmf = null;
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
                // Zeroes the view byte by byte, 8,388,608 single writes, and then flushes once.
                for (int i = 0; i < this.size; i++)
                {
                    accessor.Write(i, (byte) 0);
                }

                this.accessor.Flush();
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }
        public bool isClean()
        {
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
                if (data == null || data.Length < count)
                {
                    data = new byte[count];
                }

            
                // Unlike the file-based provider, a read that comes up short is an error here and
                // is not zero-filled.
                if (accessor.ReadArray(offset, data, 0, count) != count)
                {
                    throw new Exception("Could not read all Data!"); 
                }
            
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
        public void writeRange(int offset, byte[] data, int length)
        {
            try
            {
                // A range that runs past the end of the view throws, and that exception is wrapped
                // below.
                accessor.WriteArray(offset, data, 0, length);
                // Flush pushes the changed view pages back to the file.
                accessor.Flush();
            }
            catch (Exception e)
            {
                throw new StorageProviderException(e.Message + " - " + e.StackTrace);
            }
        }        
    }    
    
    public class StorageProviderException : Exception
    {
        /// <summary>
        /// Only the message is kept; no inner exception is attached.
        /// </summary>
        public StorageProviderException(string message) : base(message) { }
    }
}
