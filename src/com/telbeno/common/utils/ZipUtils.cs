/*
 * Zip helpers built on SharpZipLib. Both compress methods catch and discard any exception, while
 * extractFile lets exceptions reach the caller.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using com.telbeno.common.log;

namespace com.telbeno.common.utils
{
    public static class ZipUtils 
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(ZipUtils));

        public static void compressFile(string filePath, string entryName, string OutputFilePath, int CompressionLevel = 9)
        {
            try
            {
                // File.Create overwrites an existing output file.
                using (var zipStream = new ZipOutputStream(File.Create(OutputFilePath)))
                {
                    zipStream.SetLevel(CompressionLevel);

                    var buffer = new byte[4096];

                    var entry = new ZipEntry(entryName);
                    // The entry carries the local time of compression, not the source file's time.
                    entry.DateTime = DateTime.Now;
                    zipStream.PutNextEntry(entry);

                    // FileShare.ReadWrite lets the file be read while another process has it open
                    // for writing.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (BinaryReader reader = new BinaryReader(fs))
                        {
                            int sourceBytes;
                            do
                            {
                                // Copies in 4096-byte chunks until Read returns 0; the final
                                // zero-length Write adds nothing.
                                sourceBytes = reader.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    // Finish writes the archive's central directory.
                    zipStream.Finish();
                    zipStream.Close();
                }
            }
            catch (System.Exception)
            {

            }
        }

        public static void compressDirectory(string DirectoryPath, string OutputFilePath, int CompressionLevel = 9) 
        {
            try
            {
                var fastZip = new FastZip();
                // Recurses into subdirectories; the null filter includes every file.
                fastZip.CreateZip(OutputFilePath, DirectoryPath, true, null);
            }
            catch (System.Exception)
            {

            }
        }

        public static void extractFile(string zipPath, string outputFolderPath) 
        {
            var fastZip = new FastZip();
            string fileFilter = null;

            fastZip.ExtractZip(zipPath, outputFolderPath, fileFilter);
        }
    }
}
