/*
 * Queues log entries from any thread into a fixed ring of reusable LogData slots, and one
 * background thread writes them into two files: a main log and a player log. Every public logging
 * method goes through sendToFlusher, which fills the next slot under a lock on the ring and
 * signals the flusher. FlushLoop peeks at the oldest slot, writes it as a pipe-separated line, and
 * only then frees the slot with gonext. configure must run first, because until it has run every
 * log call is dropped. The files are reopened under a new timestamp when the calendar day changes,
 * and Dispose stops the thread, which then closes both streams.
 */
using UnityEngine;
using UnityEngine.Profiling;
using System;
using System.Threading;
using System.Security.Cryptography;
using com.telbeno.common.utils;
using System.IO;
using System.Text;

namespace com.telbeno.common.log
{
    public class HydraLogger : ILog
    {
        /// <summary>
        /// Each level tag is exactly five ASCII bytes, padded with a trailing space where needed,
        /// because FlushLoop always writes five bytes from whichever tag an entry carries.
        /// </summary>
        public static readonly byte[] INFOR_TYPE = Encoding.ASCII.GetBytes("INFO ");
        public static readonly byte[] WARNI_TYPE = Encoding.ASCII.GetBytes("WARN ");
        public static readonly byte[] ERROR_TYPE = Encoding.ASCII.GetBytes("ERROR");
        public static readonly byte[] DEBUG_TYPE = Encoding.ASCII.GetBytes("DEBUG");
        public static readonly byte[] EXCEP_TYPE = Encoding.ASCII.GetBytes("EXCEP");

        /// <summary>
        /// The bytes 13 and 10 are carriage return and line feed, which end every log line.
        /// </summary>
        static readonly byte[] CRLF = new byte[] { 13, 10 };
        static readonly byte[] SEPARATOR = new byte[] { (byte)'|' };
        static readonly byte[] PAREN_LEFT = new byte[] { (byte)'(' };
        static readonly byte[] PAREN_RIGHT = new byte[] { (byte)')' };

		static readonly int MAX_LOGS_BEFORE_BLOCKING = 1000; // this is a certain bloat, but better that instead of: lose a log, run out of memory, catching exceptions or using the disk in another threads just for this.
        
		/// <summary>
		/// One width is shared by the class-name, state and category columns, so these columns line
		/// up across lines.
		/// </summary>
		static int COLUMN_SIZE = 17;
        /// <summary>
        /// This holds the owning class name of each logger instance, padded or cut to the column
        /// width by initialize. Every entry from this logger stores a reference to the same array.
        /// </summary>
        byte[] classname = new byte[COLUMN_SIZE];
        /// <summary>
        /// These two state buffers are static and are overwritten in place by the currentState and
        /// playerCurrentState setters. Queued entries keep a reference to the buffer, so a line
        /// shows the state as it is when the flusher writes it, not as it was at the call.
        /// </summary>
        static byte[] innerCurrentState = new byte[COLUMN_SIZE];
        static byte[] innerPlayerCurrentState = new byte[COLUMN_SIZE];


        public class LogExceptionData
        {
            public string exceptionName;
            public string message;
            public string stackTrace;
        }

        /// <summary>
        /// A slot in the ring buffer. It is reused again and again instead of being allocated per
        /// log call.
        /// </summary>
        public class LogData
        {
            public byte[] type;
            public byte[] classname;
            public Enum category;
            public LogExceptionData e;
            public object[] data;
            public bool isPlayerLog;
            public byte[] currentState;

            /// <summary>
            /// The exception is reduced to its type name, message and stack trace at call time.
            /// When e is null the field is left as it is, so the slot depends on clear having
            /// already set it to null after the previous use.
            /// </summary>
            public void fill(byte[] currentState, byte[] type, byte[] classname, Enum category, Exception e, bool isPlayerLog, object[] data)
            {
                this.currentState = currentState;
                this.type = type;
                this.classname = classname;
                this.category = category;
                if( e != null)
                    this.e = new LogExceptionData()
                    {
                        exceptionName = e.GetType().Name,
                        message = e.Message,
                        stackTrace = e.StackTrace
                    };
                this.isPlayerLog = isPlayerLog;
                this.data = data;
            }

            /// <summary>
            /// This drops the references to the caller's arguments and exception once the entry is
            /// written. currentState and isPlayerLog are left as they are, because the next fill
            /// overwrites them.
            /// </summary>
            public void clear()
            {
                type = null;
                classname = null;
                category = null;
                e = null;
                data = null;    
            }
        }

        public static Action<byte[], byte[], byte[], Enum, Exception, bool, object[]> editorPlayerLogCallback = null;

        /// <summary>
        /// This flag is set only at the end of configure. sendToFlusher checks it, and discards
        /// every log call made before configure has run.
        /// </summary>
        static bool isConfigured = false;

        static bool running = true;
        /// <summary>
        /// sendToFlusher sets this event when it adds an entry, so the flusher wakes at once
        /// instead of waiting out its 100 ms timeout.
        /// </summary>
        static AutoResetEvent addSignal = new AutoResetEvent(false);
        /// <summary>
        /// The ring holds 1000 slots. Because equal indices mean empty, tryToSendToFlusher accepts
        /// at most 999 pending entries, so poolIndex can never catch up to flushIndex from behind.
        /// </summary>
        static LogData[] logDataCircularPool = new LogData[MAX_LOGS_BEFORE_BLOCKING];
        /// <summary>
        /// poolIndex is the next slot to fill, flushIndex is the next slot to write, and inQueue
        /// counts the slots between them. All three change only while the ring is locked.
        /// </summary>
        static int poolIndex = 0;
        static int flushIndex = 0;
        static int inQueue = 0;
        static string basename;
        static FileStream stream;
        static FileStream playerLogStream;
        static Thread flusher;
		static DateTime today;



        /// <summary>
        /// This writes the class's short name into the classname column. For example, a class named
        /// FileUtils becomes "FileUtils" followed by 8 spaces.
        /// </summary>
        public void initialize(Type clazzType)
        {
             HydraLogger.toFixedByteArray(this.classname, clazzType.Name, COLUMN_SIZE);
        }

        /// <summary>
        /// Setting this affects every logger instance and any entries not yet flushed, because they
        /// all share the one buffer.
        /// </summary>
        public static string currentState
        {
            set
            {
                toFixedByteArray(innerCurrentState, value, COLUMN_SIZE);
            }
        }

        public static string playerCurrentState
        {
            set
            {
                toFixedByteArray(innerPlayerCurrentState, value, COLUMN_SIZE);
            }
        }

        /// <summary>
        /// This copies the ASCII bytes of name into buffer, cut at size, and fills the rest with
        /// spaces. For example, "Menu" becomes 4 letters and 13 spaces. A name of 17 or more
        /// characters fills the column with no padding.
        /// </summary>
        private static void toFixedByteArray(byte[] buffer, string name, int size)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(name);

            for (int i = 0; i < Math.Min(bytes.Length, size); i++)
                buffer[i] = bytes[i];
            for (int i = 0; i < COLUMN_SIZE - bytes.Length; i++)
                buffer[i + bytes.Length] = (byte)' ';
        }

        /// <summary>
        /// This must be called once, before any logging. It creates the directory, allocates every
        /// pool slot, opens both files and starts the background flusher, and only then enables
        /// logging.
        /// </summary>
        public static void configure(string directory, string prefix)
        {
            Directory.CreateDirectory(directory);
            basename = Path.Combine(directory, prefix);
            LoggerFactory.logDirectory = directory;

            for(int i = 0; i < MAX_LOGS_BEFORE_BLOCKING; i++)
                logDataCircularPool[i] = new LogData();

            createLogFile();

            flusher = new Thread(FlushLoop);            
            flusher.IsBackground = true;
            flusher.Start();

            isConfigured = true;
        }

        /// <summary>
        /// Both files share one timestamp, down to the second. FileMode.Create empties an existing
        /// file with the same name, and FileShare.Read lets other readers open the files while they
        /// stay open for writing here.
        /// </summary>
        private static void createLogFile()
        {
            today = DateTime.Now;
			string dt = today.ToString("[yyyy-MM-dd]-[HH.mm.ss]");
            string filename = $"{basename}-{dt}.log";
            string playerfilename = $"{basename}-PLAYER-{dt}.log";
            stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
            playerLogStream = new FileStream(playerfilename, FileMode.Create, FileAccess.Write, FileShare.Read);
            LoggerFactory.currentLogFileName = filename;
            LoggerFactory.currentPlayerLogFilename = playerfilename;
        }

        /// <summary>
        /// This returns the oldest pending slot without advancing flushIndex. The slot stays
        /// counted in inQueue, so no producer can refill it while it is being written.
        /// </summary>
        static bool tryToGetCurrentLogData(out LogData logdata)
        {
            lock (HydraLogger.logDataCircularPool)
            {
                if ( HydraLogger.flushIndex != HydraLogger.poolIndex)
                {
                    logdata = logDataCircularPool[HydraLogger.flushIndex];
                    return true;
                }
                else
                {
                    logdata = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Each line has this layout: timestamp|TYPE |class|state|category|, then an optional
        /// exception, then the data arguments written back to back, then CRLF. The 1024-byte buffer
        /// serves both as the timestamp buffer and as the scratch space for formatting numbers.
        /// </summary>
        static void FlushLoop()
        {
            CustomSampler sampler = CustomSampler.Create("Hydra Logger");
            byte[] bufferdate = new byte[1024];
            
            while (HydraLogger.running)
            {

                // The 100 ms timeout lets the loop check running again even when nothing is
                // logged.
                addSignal.WaitOne(100);
                LogData logdata = null;
                try
                {
                    while (tryToGetCurrentLogData(out logdata))
                    {
                        // Entries from the PLAYER_ methods go to the player file and all other
                        // entries go to the main file.
                        FileStream fileStreamCached = logdata.isPlayerLog ? playerLogStream : stream;
                        DateTime now = DateTime.Now;
                        // Rotation happens when a line is about to be written on a different
                        // calendar date than the date the files were opened. A quiet midnight
                        // therefore causes no rotation until the next entry arrives.
                        if (today.Day != now.Day || today.Month != now.Month || today.Year != now.Year)
                        { // let's rotate
                            rotatelogfile();
                            // The stream is chosen again because rotatelogfile closed the streams
                            // picked above.
                            fileStreamCached = logdata.isPlayerLog ? playerLogStream : stream;
                        }
                        var count = BufferUtils.datetimeToBuffer(now, bufferdate);
                        fileStreamCached.Write(bufferdate, 0, count);
                        fileStreamCached.Write(SEPARATOR, 0, 1);

                        fileStreamCached.Write(logdata.type, 0, 5);
                        fileStreamCached.Write(SEPARATOR, 0, 1);

                        fileStreamCached.Write(logdata.classname, 0, logdata.classname.Length);
                        fileStreamCached.Write(SEPARATOR, 0, 1);

                        // innerCurrentState.Length equals COLUMN_SIZE, so this writes a full
                        // column from the state buffer the entry holds, whether that is the game
                        // state or the player state.
                        fileStreamCached.Write(logdata.currentState, 0, innerCurrentState.Length);
                        fileStreamCached.Write(SEPARATOR, 0, 1);

                        LogUtils.stringToStream(fileStreamCached, Enum.GetName(logdata.category.GetType(), logdata.category), COLUMN_SIZE);
                        fileStreamCached.Write(SEPARATOR, 0, 1);

                        // An exception is written as TypeName(message) followed directly by its
                        // stack trace, all at full length.
                        if (logdata.e != null)
                        {
                            LogUtils.stringToStream(fileStreamCached, logdata.e.exceptionName, int.MaxValue);
                            fileStreamCached.Write(PAREN_LEFT, 0, 1);
                            LogUtils.stringToStream(fileStreamCached, logdata.e.message, int.MaxValue);
                            fileStreamCached.Write(PAREN_RIGHT, 0, 1);
                            LogUtils.stringToStream(fileStreamCached, logdata.e.stackTrace, int.MaxValue);
                        }

                        for (int j = 0; j < logdata.data.Length; j++)
                        {
                            object obj = logdata.data[j];
                            if (obj == null)
                            {
                                LogUtils.stringToStream(fileStreamCached, "NULL", int.MaxValue);
                            }
                            else
                            {
                                var typecode = LogUtils.getTypeCode(obj);
                                // Enums are tested on their own here because Type.GetTypeCode
                                // returns the enum's underlying integer code. Without this test an
                                // enum would print as a number instead of its name.
                                if (typecode == TypeCode.Object || obj is Enum) // specialConversion
                                {
                                    if( obj is Type)
                                    {
                                        LogUtils.stringToStream(fileStreamCached, (obj as Type).FullName, int.MaxValue);
                                    }
                                    else
                                    {
                                        LogUtils.writeObjectToStream(bufferdate, fileStreamCached, obj);
                                    }
                                }
                                else
                                {
                                    LogUtils.writePrimitiveToStream(typecode, bufferdate, fileStreamCached, obj);
                                }
                            }
                        }
                        
                        // Each entry is flushed as soon as it is written, so the file stays
                        // current if the process dies.
                        fileStreamCached.Write(CRLF, 0, 2);
                        fileStreamCached.Flush();

                        // The slot is released only after its bytes are written. This is what
                        // keeps producers from overwriting an entry that is still being formatted.
                        gonext(logdata);
                    }
                }
                catch( Exception e)
                {
                    // The failing entry is skipped, so the loop does not retry it forever. A note
                    // then goes to the main file, whichever file the entry was meant for.
                    gonext(logdata);
                    try
                    {
                        stream.Write(CRLF, 0, 2);
                        byte[] bytes = Encoding.UTF8.GetBytes("FAILED TO LOG " + e.Message + " " + e.StackTrace);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Write(CRLF, 0, 2);
                        stream.Flush();
                    }
                    catch (Exception)
                    {
                        // The stream itself is failing; keep the flusher thread alive.
                    }
                }
            }
            // This is reached only after Dispose has cleared running.
            closeStreams();
            Profiler.EndThreadProfiling();
        }

        private static void gonext(LogData logdata)
        {
            lock (HydraLogger.logDataCircularPool)
            {
                if (logdata != null)
                    logdata.clear();
                incrementFlushIndex();
            }
        }

		/// <summary>
		/// Closing the streams before createLogFile matters because createLogFile replaces the
		/// static stream fields.
		/// </summary>
		static void rotatelogfile()
        {
            closeStreams();
            createLogFile();
        }

        private static void closeStreams()
        {
            stream.Flush();
            stream.Close();
            playerLogStream.Flush();
            playerLogStream.Close();
        }

        /// <summary>
        /// The flusher sees the flag within one wait of up to 100 ms, finishes the batch it is
        /// draining, and then closes both files. Entries queued after that are never written.
        /// </summary>
        public static void Dispose()
        {
            HydraLogger.running = false;
        }


        /// <summary>
        /// These five methods write to the main file, with the shared game state in the state
        /// column.
        /// </summary>
        public void INFO(Enum category, params object[] data)
        {
            sendToFlusher(innerCurrentState, INFOR_TYPE, classname, category, null, false, data);
        }
        public void WARNING(Enum category, params object[] data)
        {
            sendToFlusher(innerCurrentState, WARNI_TYPE, classname, category, null, false, data);
        }

        public void ERROR(Enum category, params object[] data)
        {
            sendToFlusher(innerCurrentState, ERROR_TYPE, classname, category, null, false, data);
        }

        public void DEBUG(Enum category, params object[] data)
        {
            sendToFlusher(innerCurrentState, DEBUG_TYPE, classname, category, null, false, data);
        }

        public void EXCEPTION(Enum category, Exception e, params object[] data)
        {
            sendToFlusher(innerCurrentState, EXCEP_TYPE, classname, category, e, false, data);
        }

        /// <summary>
        /// The PLAYER_ variants write to the player file and use playerCurrentState in the state
        /// column.
        /// </summary>
        public void PLAYER_INFO(Enum category, params object[] data)
        {
            sendToFlusher(innerPlayerCurrentState, INFOR_TYPE, classname, category, null, true, data);
        }
        public void PLAYER_WARNING(Enum category, params object[] data)
        {
            sendToFlusher(innerPlayerCurrentState, WARNI_TYPE, classname, category, null, true, data);
        }

        public void PLAYER_ERROR(Enum category, params object[] data)
        {
            sendToFlusher(innerPlayerCurrentState, ERROR_TYPE, classname, category, null, true, data);
        }

        public void PLAYER_DEBUG(Enum category, params object[] data)
        {
            sendToFlusher(innerPlayerCurrentState, DEBUG_TYPE, classname, category, null, true, data);
        }

        public void PLAYER_EXCEPTION(Enum category, Exception e, params object[] data)
        {
            sendToFlusher(innerPlayerCurrentState, EXCEP_TYPE, classname, category, e, true, data);
        }

        /// <summary>
        /// This writes the same entry twice, first to the player file and then to the main file.
        /// </summary>
        public void BOTH_DEBUG(Enum category, params object[] data)
        {
            PLAYER_DEBUG(category, data);
            DEBUG(category, data);
        }

        /// <summary>
        /// When the ring is full, the calling thread sleeps in 100 ms steps until the flusher frees
        /// a slot, so logging blocks instead of dropping entries.
        /// </summary>
        static void sendToFlusher(byte[] currentState, byte[] type, byte[] classname, Enum category, Exception e, bool isPlayerLog, params object[] data)
        {
			if( !isConfigured)
				return;
			while (!tryToSendToFlusher(currentState, type, classname, category, e, isPlayerLog, data))
				Thread.Sleep(100);
        }

        /// <summary>
        /// The check against MAX_LOGS_BEFORE_BLOCKING - 1 keeps one slot always empty, as the
        /// ring's equal-means-empty rule requires.
        /// </summary>
        static bool tryToSendToFlusher(byte[] currentState, byte[] type, byte[] classname, Enum category, Exception e, bool isPlayerLog, params object[] data)
        {
            lock (logDataCircularPool)
            {
                if (inQueue >= MAX_LOGS_BEFORE_BLOCKING - 1)
                    return  false;
                else
                {
                    logDataCircularPool[poolIndex].fill(currentState, type, classname, category, e, isPlayerLog, data);
                    incrementPoolIndex();
                    addSignal.Set();
                    return true;
                }
            }
        }

        static void incrementPoolIndex()
        {
            poolIndex++;
            if (poolIndex == MAX_LOGS_BEFORE_BLOCKING)
                poolIndex = 0;
            inQueue++;
        }

        /// <summary>
        /// This is called only from gonext while the ring is locked, and it undoes the count that
        /// incrementPoolIndex added.
        /// </summary>
        static void incrementFlushIndex()
        {
            flushIndex++;
            if (flushIndex == MAX_LOGS_BEFORE_BLOCKING)
                flushIndex = 0;
            inQueue--;
        }

    }

}
