/*
 * Builds and verifies a manifest of SHA256 digests for every file under a directory.
 * generateChecksumList hashes the files in parallel through WorkerManager jobs. It collects
 * "relative path|hex digest" lines into one shared list, sorts them ordinally and appends a final
 * "CHECKSUM|digest" line. createChecksumFile writes that manifest as checksum.txt at build time,
 * and checkCheckSum regenerates it for a directory and compares it line by line with a stored one.
 * performeChecksumCheck runs the check on a background thread, and the static
 * interruptChecksumFlag lets other code cut a running check short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine.Profiling;
using com.telbeno.common.log;

namespace com.telbeno.common.utils
{
    public class HashUtils
    {
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(HashUtils));

        /// <summary>
        /// Polled by the WorkerManager that checkCheckSum creates. Setting it while a check is
        /// hashing stops the workers and makes the check report success, and the check then resets
        /// it to false.
        /// </summary>
        public static bool interruptChecksumFlag;

        // Computes the SHA256 checksum for a file
        public static string computeFileChecksum(string filename)
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(filename);
            return bytesToString(sha256.ComputeHash(stream));
        }

        // Computes the SHA256 checksum for a string
        public static string computeStringChecksum(string data)
        {
            using var sha256 = SHA256.Create();
            var bytes = Encoding.ASCII.GetBytes(data);
            return bytesToString(sha256.ComputeHash(bytes));
        }

        // Converts the bytes to string
        public static string bytesToString(byte[] bytes)
        {
            var result = new StringBuilder();
            foreach (var b in bytes)
                result.Append(b.ToString("x2"));

            return result.ToString();
        }

        // Verifies the checksums on a background thread and logs the result
        public static void performeChecksumCheck(string checksumfile, string directory, Action<ChecksumResult> onPass, Action<ChecksumResult> onFail)
        {
            CustomSampler.Create("Checksum");

            // As a background thread it does not keep the process alive, and onPass and onFail run
            // on it rather than on the caller's thread; AppUtils.ExecuteInMainContext can move
            // work to the main thread.
            new Thread(() => 
            {
                logger.INFO(LogCategory.CHECKSUM, "Performing checksum tests");
                var result = checkCheckSum(checksumfile, directory);
                if (!result.success)
                {
                    foreach (var failure in result.failList)
                    {
                        logger.ERROR(LogCategory.CHECKSUM, "Checksum failed: ", failure);
                    }
                    // An interrupted check counts as success, so only mismatches and errors reach
                    // onFail.
                    onFail?.Invoke(result);
                    return;
                }
                logger.INFO(LogCategory.CHECKSUM, "checksums succeeded");
                onPass?.Invoke(result);
                Profiler.EndThreadProfiling();
            })
            {
                IsBackground = true
            }.Start();        
        }

        /// <summary>
        /// success stays false unless every comparison passes or the check was interrupted, and the
        /// two global digests are filled only when both manifests have the same line count and
        /// nothing threw.
        /// </summary>
        public class ChecksumResult 
        {
            public bool success;
            public string expectedGlobalChecksum;
            public string fileGlobalChecksum;
            public List<string> failList = new List<string>();
        }

        // Verifies file integrity
        public static ChecksumResult checkCheckSum(string checksumFilename, string appDirectory, Action<float, string> progressCallback = null)
        {
            var result = new ChecksumResult();

            if (!File.Exists(checksumFilename))
            {
                result.failList.Add(checksumFilename + " not found!");
                return result;
            }

            if (!Directory.Exists(appDirectory))
            {
                result.failList.Add(appDirectory + " not found!");
                return result;
            }

            // One worker fewer than the processor count but never below two, e.g. 8 processors
            // give 7 workers and 2 give 2.
            var workerManager = new WorkerManager(Math.Max(2, Environment.ProcessorCount - 1), progressCallback, () => interruptChecksumFlag);

            try
            {
                var checksumLines = generateChecksumList(workerManager, appDirectory).ToArray();
                
                // Clearing the flag lets the next check run in full; the skipped check reports
                // success with an empty fail list.
                if (workerManager.wasInterrupted)
                {
                    interruptChecksumFlag = false;
                    logger.DEBUG(LogCategory.CHECKSUM, "checksum test bypassed");
                    result.success = true;
                    return result;
                }

                var generatedGlobalChecksum = checksumLines[checksumLines.Length - 1].Split('|')[1];

                var expectedChecksumLines = File.ReadAllLines(checksumFilename);
                // An empty manifest file makes this index -1 and throws; the catch below then
                // returns a failed result with no message.
                var checksumLineFile = expectedChecksumLines[expectedChecksumLines.Length - 1].Split('|')[1];
                // Lines are compared as sets both ways: stored lines not regenerated are reported
                // as missing, and regenerated lines not stored are reported as extra. Because each
                // line carries its digest, a changed file appears in both lists.
                if (checksumLines.Length != expectedChecksumLines.Length)
                {
                    result.failList.Add("Wrong number of files");

                    foreach (var extra in expectedChecksumLines.Except(checksumLines))
                    {
                        result.failList.Add("Missing file: " + extra);
                    }

                    foreach (var missing in checksumLines.Except(expectedChecksumLines))
                    {
                        result.failList.Add("Extra file: " + missing);
                    }

                    return result;
                }

                // With equal counts a positional comparison is enough, since both manifests come
                // from generateChecksumList sorted ordinally.
                for (int i = 0; i < checksumLines.Length; i++)
                {
                    if (!checksumLines[i].Equals(expectedChecksumLines[i]))
                    {
                        result.failList.Add("FAIL|" + checksumLines[i] + " <=> " + expectedChecksumLines[i]);
                    }
                }

                result.expectedGlobalChecksum = checksumLineFile;
                result.fileGlobalChecksum = generatedGlobalChecksum;
                result.success = result.fileGlobalChecksum.Equals(result.expectedGlobalChecksum) && result.failList.Count == 0;
            }
            catch (Exception e)
            {
                // Any I/O or parsing exception is logged and the result goes back with success
                // still false.
                logger.EXCEPTION(LogCategory.CHECKSUM, e);
            }

            return result;
        }

        // Gets the files related to the build from the directry
        private static string[] getfilenamesForChecksum(string directory)
        {
            // Skips any file whose path ends in checksum.txt or gc.log, so the manifest never
            // lists itself.
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .Where(x => !x.EndsWith("checksum.txt") && !x.EndsWith("gc.log"))
                .ToArray();
        }

        // Creates the checksum file (used on the build process)
        // progressCallback will be called with progress as 0..1, and a message about what is being processed
        public static void createChecksumFile(string buildDirectory, Action<float, string> progressCallback)
        {
            var checksumFilename = Path.Combine(buildDirectory, "checksum.txt");

            if (File.Exists(checksumFilename))
            {
                File.Delete(checksumFilename);
            }
            
            // The interrupt condition is always false, so interruptChecksumFlag cannot cut a
            // build-time manifest short.
            var lines = generateChecksumList(new WorkerManager(Math.Max(2, Environment.ProcessorCount - 1), progressCallback, () => false), buildDirectory);
            
            File.WriteAllLines(checksumFilename, lines.ToArray());
        }

        // Generates the resulting lines of the checksum file
        private static List<string> generateChecksumList(WorkerManager workerManager, string buildDirectory)
        {
            var filenames = getfilenamesForChecksum(buildDirectory);
            var lines = new List<string>();
            // Removing the trailing separator lets ChecksumJob cut exactly the directory plus one
            // separator, e.g. "C:\build\" becomes "C:\build" and "C:\build\data\a.bin" yields
            // "data\a.bin".
            buildDirectory = buildDirectory.TrimEnd('/');
            buildDirectory = buildDirectory.TrimEnd('\\');

            workerManager.start();

            foreach (var path in filenames)
            {
                var job = new ChecksumJob(path, buildDirectory, ref lines);
                workerManager.addJob(job);
            }
        
            workerManager.waitForJobsEnd();
            workerManager.stop();
            
            // Jobs finish in any order, so an ordinal sort gives the same, culture-independent
            // order on every run.
            lines.Sort(StringComparer.Ordinal);

            // The global digest covers the sorted lines joined with no separator and is appended
            // after them, so it never hashes itself.
            var globalChecksum = computeStringChecksum(string.Join("", lines));
            lines.Add("CHECKSUM|" + globalChecksum);

            return lines;
        }

        public class ChecksumJob : IWorkerJob
        {
            private string path;
            private readonly string buildDirectory;
            private readonly List<string> lines;

            public ChecksumJob(string path, string buildDirectory, ref List<string> lines)
            {
                this.path = path;
                this.buildDirectory = buildDirectory;
                this.lines = lines;
            }

            public void execute() 
            {
                var fileChecksum = computeFileChecksum(path);
                var line = path.Substring(this.buildDirectory.Length + 1) + "|" + fileChecksum;
                // Several workers append at once and List<T> does not support concurrent writes,
                // so the shared list itself serves as the lock.
                lock(lines)
                {
                    lines.Add(line);
                }
            }
        }
    }
}
