/*
 * Provides file and directory helpers: best-effort recursive deletion, copying, and atomic writes
 * through a temporary file with File.Replace. It also handles strings stored as a SHA-256 digest
 * followed by their UTF-8 bytes, lets files still open for writing by the logger be read, and
 * creates log files in the directory that HydraLogger.configure set.
 */
using com.telbeno.common.log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace com.telbeno.common.utils
{
    public class FileUtils
    {
        static readonly ILog logger = LoggerFactory.getLogger(typeof(FileUtils));

        private const int bufferSize = 4096 * 2;

        /// <summary>
        /// One SHA-256 instance serves both writeHashedString and HashedString.hashMatchesData.
        /// </summary>
        static SHA256 sha256Hash = SHA256.Create();


        public static void removeDirectory(string path)
        {
            removeDirectory(new DirectoryInfo(path));
        }

        /// <summary>
        /// This deletes depth-first and swallows every error, so a file that cannot be deleted
        /// leaves its directory, and every parent above it, in place without any report.
        /// </summary>
        public static void removeDirectory(DirectoryInfo dirinfo)
        {
            if (dirinfo.Exists)
            {
                foreach (FileInfo fileToDelete in dirinfo.GetFiles())
                {
                    try { fileToDelete.Delete(); }
                    catch (Exception e) { }
                }
                foreach (System.IO.DirectoryInfo subDir in dirinfo.GetDirectories()) { removeDirectory(subDir); }
                try { dirinfo.Delete(); }
                catch (Exception e) { }
            }
        }


        /// <summary>
        /// Unlike removeDirectory, a failure during the recursive delete throws here.
        /// </summary>
        public static void deleteAndCreateFolder(string buildDirectory)
        {
            if (System.IO.Directory.Exists(buildDirectory))
            {
                System.IO.Directory.Delete(buildDirectory, true);
            }
            System.IO.Directory.CreateDirectory(buildDirectory);
        }

        public static void createDirectoriesForPathIfNeeded(String path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void createDirectoriesForFileIfNeeded(String filename)
        {
            string dir = Path.GetDirectoryName(filename);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// The file layout is the 32-byte digest of the UTF-8 data, followed by the data itself.
        /// For example, "ab" is stored as 34 bytes.
        /// </summary>
        public static void writeHashedString(string path, string data)
        {            
            byte[] bytes = Encoding.UTF8.GetBytes(data);            
            byte[] hash = sha256Hash.ComputeHash(bytes);
            byte[] hashedData = new byte[bytes.Length + 32];
            for (int i = 0; i < 32; i++)
                hashedData[i] = hash[i];
            for (int i = 0; i < bytes.Length; i++)
                hashedData[i + 32] = bytes[i];
            FileUtils.writeBytes(path, hashedData);
        }

        /// <summary>
        /// The target is created empty first because File.Replace requires the destination to
        /// exist. The bytes go to a .tmp file written through to disk and then replace the target
        /// in one step.
        /// </summary>
        public static void writeBytes(string filename, byte[] bytes)
        {
            if (!File.Exists(filename))
                File.Create(filename).Close();

            string filenameTmp = filename + ".tmp";
            if (File.Exists(filenameTmp))
                File.Delete(filenameTmp);
            
            Stream FileHandler = new FileStream(filenameTmp, System.IO.FileMode.Create, FileAccess.Write, FileShare.ReadWrite, bufferSize, FileOptions.WriteThrough);
            FileHandler.Write(bytes, 0, bytes.Length);            
            FileHandler.Flush();
            FileHandler.Close();            
            File.Replace(filenameTmp, filename, null);
        }

        /// <summary>
        /// readHashedString fills an instance, and hashMatchesData hashes data again to compare
        /// against the stored digest.
        /// </summary>
        public class HashedString
        {
            public bool hashMatchesData()
            {
                // A missing hash, or one that is not 32 bytes long, counts as a mismatch without
                // hashing anything.
                if( hash == null || hash.Length != 32)
                {
                    return false;
                }
                byte[] computedHash = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(data));
                return hash.SequenceEqual(computedHash);
            }

            public string data = "";
            public byte[] hash = new byte[32];
        }

        /// <summary>
        /// A file shorter than 32 bytes yields a new HashedString with none of its fields filled
        /// from the file. A file of exactly 32 bytes yields an empty data string.
        /// </summary>
        public static HashedString readHashedString(string path)
        {
            HashedString hashedString = new HashedString();
            byte[] bytes = readBytes(path);
            if(bytes.Length < 32)
            {
                return hashedString;
            }
            for (int i = 0; i < 32; i++)
                hashedString.hash[i] = bytes[i];
            if (bytes.Length > 32)
            {
                byte[] valueBytes = new byte[bytes.Length - 32];
                for (int i = 0; i < bytes.Length - 32; i++)
                    valueBytes[i] = bytes[i + 32];
                hashedString.data = Encoding.UTF8.GetString(valueBytes);
            } else
            {
                hashedString.data = "";
            }
            return hashedString;
        }

        /// <summary>
        /// The whole file is read with a single Read call into an array the size of the file.
        /// </summary>
        public static byte[] readBytes(string path)
        {            
            byte[] readBytes = null;
            using (FileStream FileHandler = new FileStream(path, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize, false))

            {                
                readBytes = new byte[FileHandler.Length];
                FileHandler.Read(readBytes, 0, (int)FileHandler.Length);
            }
            return readBytes;
        }

        /// <summary>
        /// Files that already exist at the destination are skipped, not overwritten. Subdirectories
        /// are copied only when copySubDirs is true.
        /// </summary>
        public static void copyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string destPath = Path.Combine(destDirName, file.Name);
                if (!File.Exists(destPath))
                    file.CopyTo(destPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string destPath = Path.Combine(destDirName, subdir.Name);
                    copyDirectory(subdir.FullName, destPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Failures are logged as a warning followed by the exception, and are not rethrown.
        /// </summary>
        public static void deleteFile(string filename)
        {
            try
            {
                File.Delete(filename);
            } catch( Exception e)
            {
                logger.WARNING(LogCategory.GAME_TERMINAL, "Could not remove file");
                logger.EXCEPTION(LogCategory.GAME_TERMINAL, e);
            }
        }

        /// <summary>
        /// Each invalid character is replaced on its own. For example, "a/b" becomes "a_b".
        /// </summary>
        public static string sanitizedFileName(string fileName, string replacement = "_")
        {            
            return removeInvalidChars.Replace(fileName, replacement);
        }

        private static readonly Regex removeInvalidChars = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]",
            RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// The file is placed in LoggerFactory.logDirectory, so HydraLogger.configure must have run
        /// first. An existing file with the same name is opened at its start, not appended to.
        /// </summary>
        public static FileStream createLogFile(string prefix, System.DateTime today)
        {
            string dt = today.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
            string filename = $"{prefix}-{dt}.log";
            string filepath = Path.Combine(LoggerFactory.logDirectory, filename);
            if (!File.Exists(filepath))
                File.Create(filepath).Close();
            return File.Open(filepath, System.IO.FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
        }

        /// <summary>
        /// FileShare.ReadWrite allows opening a file that another stream still holds open for
        /// writing, such as the log files HydraLogger keeps open.
        /// </summary>
        public static string[] ReadAllLinesSharedSafe(string path)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var streamReader = new StreamReader(fileStream))
            {
                List<string> lines = new List<string>();
                while (!streamReader.EndOfStream)
                {
                    lines.Add(streamReader.ReadLine());
                }
                return lines.ToArray();
            }
        }


    }
}
