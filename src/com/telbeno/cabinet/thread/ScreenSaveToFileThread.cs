/*
 * Encodes raw screen captures to JPEG files on a pool of worker threads. Callers hand over a pixel
 * buffer through AppendSaveToFile. The lazily created singleton starts five Job threads that poll
 * screenshotsQueue, reorder each pixel's bytes, optionally flip rows, encode at quality 75 and
 * write the file. Each path is tracked in pathsBeingProcessedByJobs while a job owns it, so
 * screenshotsInQueueAndBeingProcessedByJobs can list every unfinished screenshot. Stop clears
 * running, and each job exits after its current item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.telbeno.common.log;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using ImageConversion = UnityEngine.ImageConversion;

namespace com.telbeno.cabinet.thread
{
    public class ScreenSaveToFileThread
    {
        /// <summary>
        /// Producers enqueue under GAMERECALL_GLOBAL_LOCK; jobs dequeue without it, relying on the
        /// concurrent queue.
        /// </summary>
        public ConcurrentQueue<Container> screenshotsQueue = new ConcurrentQueue<Container>();
        /// <summary>
        /// Guarded by locking the list itself; holds a path from dequeue until the job's finally
        /// block, whether or not the save succeeded.
        /// </summary>
        public List<string> pathsBeingProcessedByJobs = new List<string>();

        public class Container
        {
            public string path;
            /// <summary>
            /// The job that dequeues the container copies these bytes and disposes the native
            /// array, so the caller must not dispose or reuse it after handing it over.
            /// </summary>
            public Unity.Collections.NativeArray<byte> bytes;
            public UnityEngine.Experimental.Rendering.GraphicsFormat format;
            public uint width;
            public uint height;
            /// <summary>
            /// When true, rows are reversed top to bottom before encoding.
            /// </summary>
            public bool flip;

            public Container(string path, Unity.Collections.NativeArray<byte> bytes, UnityEngine.Experimental.Rendering.GraphicsFormat format, uint width, uint height, bool flip)
            {
                this.path = path;
                this.bytes = bytes;
                this.format = format;
                this.width = width;
                this.height = height;
                this.flip = flip;
            }
        }


        private static ScreenSaveToFileThread _instance;
        /// <summary>
        /// Created on first access; creating it starts the job threads.
        /// </summary>
        public static ScreenSaveToFileThread Instance { get => _instance == null ? _instance = new ScreenSaveToFileThread() : _instance; }
        public static object GAMERECALL_GLOBAL_LOCK = new object();

        private static readonly ILog logger = LoggerFactory.getLogger(typeof(ScreenSaveToFileThread));

        #region THREAD
        /// <summary>
        /// Number of worker threads the constructor starts, each running its own Job.
        /// </summary>
        private static int JOBS_COUNT = 5;

        private Job[] jobs = new Job[JOBS_COUNT];
        private bool running = true;

        private ScreenSaveToFileThread()
        {
            for (int i = 0; i < JOBS_COUNT; ++i)
            {
                var job = new Job(this);
                jobs[i] = job;
                // These are foreground threads; they run until Stop clears running.
                new Thread(job.run).Start();
            }
        }

        public void AppendSaveToFile(string path, Unity.Collections.NativeArray<byte> data, UnityEngine.Experimental.Rendering.GraphicsFormat format, uint width, uint height, bool flip = true)
        {
            lock (GAMERECALL_GLOBAL_LOCK)
            {
                var container = new Container(path, data, format, width, height, flip);
                screenshotsQueue.Enqueue(container);
            }
        }

        public void Stop()
        {
            running = false;
        }

        public string[] screenshotsInQueueAndBeingProcessedByJobs()
        {
            lock (pathsBeingProcessedByJobs)
            {
                // Queued paths come first, then paths being written. A path stays in the in-progress
                // list until its job's finally removes it.
                var result = screenshotsQueue.Select(x => x.path).Concat(pathsBeingProcessedByJobs).ToArray();
                return result;
            }
        }

        public class Job
        {
            private ScreenSaveToFileThread _saver;
            public Job(ScreenSaveToFileThread saver)
            {
                _saver = saver;
            }

            public void run()
            {
                while (_saver.running)
                {
                    // The Count check avoids a needless dequeue, but TryDequeue can still fail
                    // when another job took the item first, so its result is tested.
                    if (_saver.screenshotsQueue.Count > 0)
                    {
                        if (_saver.screenshotsQueue.TryDequeue(out var container))
                        {
                            lock (_saver.pathsBeingProcessedByJobs)
                            {
                                _saver.pathsBeingProcessedByJobs.Add(container.path);
                            }
                            try
                            {
                                // Copying to a managed array first lets the native buffer be
                                // released at once.
                                var bytes = container.bytes.ToArray();
                                container.bytes.Dispose();
                                // Rotates each 4-byte group left by one: bytes A B C D become B C
                                // D A, moving each pixel's first byte to its end.
                                for (int i = 0; i < bytes.Length; i += 4)
                                {
                                    var tmp = bytes[i];
                                    bytes[i] = bytes[i + 1];
                                    bytes[i + 1] = bytes[i + 2];
                                    bytes[i + 2] = bytes[i + 3];
                                    bytes[i + 3] = tmp;
                                }

                                if (container.flip)
                                {
                                    byte[] newBytes = new byte[bytes.Length];
                                    uint src = 0;
                                    // dst is the total byte count; row j is copied to offset dst -
                                    // j*size - size. Example: width 2, height 3 gives size 8 and
                                    // dst 24, so rows 0, 1, 2 land at 16, 8 and 0.
                                    uint dst = 0 + (container.height * container.width * 4);
                                    uint size = container.width * 4;
                                    for(int j = 0; j < container.height; ++j)
                                    {
                                        System.Array.Copy(bytes, src, newBytes, dst - src - size, size);
                                        src += size;
                                    }
                                    bytes = newBytes;
                                }

                                // rowBytes 0 and quality 75 are passed; the byte reordering and
                                // flip above are done before this call.
                                var jpgBytes = ImageConversion.EncodeArrayToJPG(bytes, container.format, container.width, container.height, 0, 75);
                                
                                var directoryName = new FileInfo(container.path).Directory.FullName;
                                if (!Directory.Exists(directoryName))
                                {
                                    Directory.CreateDirectory(directoryName);
                                }

                                // FileMode.Create replaces any existing file at the path;
                                // FileShare.ReadWrite lets others open it while it is written.
                                using (var fileStream = new FileStream(container.path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                {
                                    fileStream.Write(jpgBytes, 0, jpgBytes.Length);
                                }

                                logger.DEBUG(LogCategory.GAMERECALL, $"SCREENSHOT SAVED: QueueSize({_saver.screenshotsQueue.Count}) {container.path}");

                            }
                            catch (Exception e)
                            {
                                // Failures are only logged; the screenshot is dropped, not
                                // re-queued.
                                logger.EXCEPTION(LogCategory.GAMERECALL, e, "Failed to save gamerecall to file");
                            }
                            finally
                            {
                                lock (_saver.pathsBeingProcessedByJobs)
                                {
                                    // Runs on success and failure alike, removing one occurrence
                                    // of the path.
                                    _saver.pathsBeingProcessedByJobs.Remove(container.path);
                                }
                            }

                        }
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }

                }
            }
        }
        #endregion
    }

}
