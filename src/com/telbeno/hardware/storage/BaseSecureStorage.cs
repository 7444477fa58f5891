/*
 * Stores typed values as "key|value" text records in fixed 1024-byte slots, each kept twice, once
 * in a primary area and once in a backup area 4096 slots further on, with a SHA-256 hash that is
 * checked on every read. A subclass supplies the slot reads and writes, and this class builds
 * everything else on top of them: pooled slot buffers, a map from key path to slot index, damage
 * repair, typed get/set and circular lists. Call initialize first, then open, which checks the
 * version slot, reformats on a mismatch and rebuilds the key map. Public calls lock on the
 * instance. Their errors reach the caller as SecurityException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.telbeno.common.hal;
using com.telbeno.common.log;
using com.telbeno.common.meters;
using com.telbeno.common.storage;
using com.telbeno.common.io;

namespace com.telbeno.hardware.storage
{
    public abstract class BaseSecureStorage : IStorage, HALInterface
    {
        private static ILog logger = LoggerFactory.getLogger (typeof(BaseSecureStorage));

        /// <summary>
        /// Ring of 128 two-byte buffers handed out in turn by getNextByteLengthVector. The entries
        /// are filled by initializeLengthVector.
        /// </summary>
        private byte[][] tempLengthVector = new byte [128][];

        private string storageVersion = "1.0.0";
        /// <summary>
        /// The backup area starts 4 MiB into storage. Divided by SLOT_SIZE, this gives a backup
        /// slot offset of 4194304 / 1024 = 4096, so slot 7 is mirrored at slot 4103.
        /// </summary>
        public static int BACKUP_OFFSET = 4 * 1024 * 1024;
        /// <summary>
        /// Each slot holds a 32-byte hash, a 2-byte length and then at most 1024 - 34 = 990 bytes
        /// of data.
        /// </summary>
        public static int SLOT_SIZE = 1024;
        public static int SLOT_INDEX_BACKUP_OFFSET = BACKUP_OFFSET / SLOT_SIZE;

        public abstract Type configClass { get; }

        /// <summary>
        /// A single hasher is used by every Slot in every instance.
        /// </summary>
        protected static SHA256 sha256Hash = SHA256.Create ();

        protected SlotPool slotPool;
        /// <summary>
        /// One slot's buffer. hash holds the stored hash, read from or about to be written to
        /// storage. rawDataHash is recomputed locally over raw[0..size). isOK reports whether the
        /// two agree.
        /// </summary>
        protected class Slot {
            public byte[] hash;
            public string[] data;
            /// <summary>
            /// Number of valid bytes in raw. It must be set before hashing, because both hash
            /// methods cover only raw[0..size).
            /// </summary>
            public int size;
            private byte[] rawDataHash;
            private byte[] raw;

            public byte[] rawData
            {
                get { return raw; }
                // Assigning the buffer rehashes it at once, using the size in place at that
                // moment.
                set
                {
                    raw = value;
                    updateHash ();
                }
            }

            /// <summary>
            /// Refreshes only the computed hash. After a read, this leaves the stored hash
            /// untouched so that isOK can compare the two.
            /// </summary>
            public void updateHash()
            {
                rawDataHash = sha256Hash.ComputeHash (raw, 0, size);
            }

            /// <summary>
            /// Also copies the computed hash into the stored hash, so a slot prepared for writing
            /// passes isOK and carries a matching hash to storage.
            /// </summary>
            public void updateHashes()
            {
                rawDataHash = sha256Hash.ComputeHash (raw, 0, size);
                Array.Copy (rawDataHash, hash, rawDataHash.Length);
            }

            public bool isOK
            {
                get
                {
                    // A slot whose hashes are missing or not 32 bytes counts as damaged.
                    if (hash == null || rawDataHash == null || (hash.Length != 32) || (rawDataHash.Length != 32))
                    {
                        return false;
                    }
                    for (var i = 0; i < 32; i++)
                    {
                        if (hash [i] != rawDataHash [i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        private int pos = 0;

        /// <summary>
        /// Pool entry that pairs a Slot with its raw 2-byte length field and an in-use flag.
        /// </summary>
        protected class SlotInfo
        {
            public byte[] length = new byte[2];
            public Slot slot;
            public bool used;

            public bool isOK()
            {
                return slot.isOK;
            }

            public short getLength()
            {
                // Decodes the raw length bytes in BitConverter byte order. This can differ from
                // Length, which the reader may have clamped.
                return BitConverter.ToInt16 (length, 0);
            }

            public int Length
            {
                get {
                    return slot.size;
                }
                set
                {
                    slot.size = value;
                }
            }

            public void UpdateHash()
            {
                slot.updateHash ();
            }

            public void UpdateHashes()
            {
                slot.updateHashes ();
            }

            public byte[] rawData
            {
                get { return slot.rawData; }
            }
            public byte[] hash
            {
                get { return slot.hash; }
            }
        }

        /// <summary>
        /// Fixed pool of 32 preallocated slot buffers, so reads and writes allocate no 1024-byte
        /// arrays. Every get must be matched by a recycle, or the pool runs dry.
        /// </summary>
        protected class SlotPool
        {
            private SlotInfo[] pool = new SlotInfo [32];
            object lockObj = new System.Object();
            public SlotPool()
            {
                for (int i = 0; i < pool.Length; i++)
                {
                    SlotInfo si = new SlotInfo ();
                    si.slot = new Slot ();
                    // rawData is assigned before hash exists and while size is 0, so this first
                    // hash covers zero bytes.
                    si.slot.rawData = new byte[1024];
                    si.slot.hash = new byte[32];
                    pool [i] = si;
                }
            }

            /// <summary>
            /// Hands out the first free entry and marks it used under the lock. When all 32 are in
            /// use, it returns null.
            /// </summary>
            public SlotInfo get()
            {
                lock (lockObj)
                {
                    foreach (SlotInfo poolItem in pool)
                    {
                        if (!poolItem.used)
                        {
                            poolItem.used = true;
                            return poolItem;
                        }
                    }
                }
                return null;
            }

            public void recycle(SlotInfo slotInfo)
            {
                // Frees the entry without taking the lock or clearing its contents. A later get
                // reuses the same buffers.
                slotInfo.used = false;
            }
        }

        public object selectedConfigItem { get; private set; }

        /// <summary>
        /// The slot that persists the next free slot index as "STORAGE_SLOT_INDEX|n".
        /// </summary>
        private int NEXT_SLOT_INDEX = 1;

        /// <summary>
        /// Maps each full key path to its slot index. populateSlotMap rebuilds it from the stored
        /// key names of slots 0 to nextSlotIndex - 1.
        /// </summary>
        protected Dictionary<String,int> slotMap = new Dictionary<string, int> ();

        protected IOEventManager eventManager;

        /// <summary>
        /// Never assigned here, so it keeps its default of 0: the version record lives in slot 0.
        /// </summary>
        private int VERSION_SLOT_INDEX;

        /// <summary>
        /// In-memory copy of the counter stored in slot 1. New keys take this index, and then it is
        /// incremented.
        /// </summary>
        protected int nextSlotIndex;

        public virtual void initialize(IOEventManager eventManager, object cfg)
        {
            selectedConfigItem = cfg;
            this.eventManager = eventManager;
            initializeLengthVector ();
            // The pool exists only after this call, so nothing that reads or writes slots can run
            // before initialize.
            slotPool = new SlotPool ();
        }

        public void attach()
        {
        }

        public virtual void open()
        {
            // Reads the version slot directly, without the backup comparison, so a damaged slot 0
            // shows up as a version mismatch rather than triggering recovery.
            SlotInfo individualSlot = innerReadSlot (VERSION_SLOT_INDEX);
            bool versionOK = true;

            if (individualSlot.slot.rawData == null)
            {
                versionOK = false;
            } else
            {
                // Expects exactly "STORAGE_VERSION|1.0.0". For example, "STORAGE_VERSION|0.9" or a
                // record holding two delimiters marks the version as wrong.
                string[] data = Encoding.UTF8.GetString(individualSlot.slot.rawData, 0, individualSlot.getLength()).Split('|');
                if (data.Length != 2)
                {
                    versionOK = false;
                }
                else if (!storageVersion.Equals(data[1]))
                {
                    versionOK = false;
                }
            }
            if (!versionOK)
            {
                logger.DEBUG (LogCategory.HAL, "wrong version, reinitializing");
                // Reinitializing wipes all stored data through clear() before writing fresh system
                // slots.
                initializeStorage ();
            }
            slotPool.recycle (individualSlot);
            // Must run after any reinitialization, so that the map and the counter reflect what is
            // now on storage.
            populateSlotMap ();
        }

        protected void initializeStorage()
        {
            // Lays down slots 0 to 4: the version, the next-slot counter starting at 5, and three
            // reserved records. The first user key therefore lands in slot 5.
            clear ();
            writeSlot (VERSION_SLOT_INDEX, "STORAGE_VERSION|" + storageVersion);
            writeSlot (NEXT_SLOT_INDEX, "STORAGE_SLOT_INDEX|5");
            writeSlot (2, "RESERVED_1|0");
            writeSlot (3, "RESERVED_2|0");
            writeSlot (4, "RESERVED_3|0");
        }

        protected void populateSlotMap()
        {
            slotMap.Clear ();
            // Every slot below the counter must hold a "key|..." record, or readContentKeySlot
            // throws. The reserved records are mapped under their own names.
            nextSlotIndex = readContentIntSlot (NEXT_SLOT_INDEX);
            for (int i = 0; i < nextSlotIndex; i++)
            {
                string name = readContentKeySlot (i);
                // Dictionary.Add throws if two slots carry the same key name.
                slotMap.Add (name, i);
            }
        }

        /// <summary>
        /// Reads the primary and backup copies. If either fails its hash check, tryRecovery repairs
        /// from the good copy. The primary's text is then split on '|' into slot.data, and the
        /// caller must recycle the returned entry.
        /// </summary>
        protected SlotInfo readSlot(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            string[] data = Encoding.UTF8.GetString (slot.slot.rawData, 0, slot.Length).Split('|');
            slot.slot.data = data;
            slotPool.recycle (backup);
            return slot;
        }

        private SlotInfo checkSlotAndRecoverIfSomethingWrong(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            slotPool.recycle (backup);
            return slot;
        }

        /// <summary>
        /// Parses the text after the first '|' as an unsigned decimal number, one digit per byte.
        /// For example, "STORAGE_SLOT_INDEX|42" gives 0*10+4 = 4, then 4*10+2 = 42.
        /// </summary>
        protected int readContentIntSlot(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            byte delimiter = (byte)'|';
            byte[] data = slot.rawData;
            for (int i = 0; i < slot.Length; i++)
            {
                byte c = data [i];
                // A byte above 128 also skips the byte after it, so multibyte UTF-8 text in the
                // key is stepped over without being taken for a delimiter.
                if (c > 128)
                {
                    i++;
                    continue;
                }
                if (c == delimiter)
                {
                    ++i;
                    byte scriptZero = (byte)'0';
                    int value = 0;
                    for (; i < slot.Length; i++)
                    {
                        value = (value * 10) + (data [i] - scriptZero);
                    }
                    slotPool.recycle (slot);
                    slotPool.recycle (backup);
                    return value;
                }
            }
            // Reached when no '|' occurs in the slot's data.
            throw new Exception ("Slot does not have int content");
        }

        /// <summary>
        /// Returns everything after the first '|', including any further '|' characters.
        /// </summary>
        protected string readContentStringSlot(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            byte delimiter = (byte)'|';
            byte[] data = slot.rawData;

            for (int i = 0; i < slot.Length; i++)
            {
                var c = data [i];
                if (c > 128)
                {
                    i++;
                    continue;
                }
                if (c == delimiter)
                {
                    slotPool.recycle (slot);
                    slotPool.recycle (backup);
                    return Encoding.UTF8.GetString (slot.slot.rawData, i + 1, slot.Length - (i + 1));
                }
            }
            throw new Exception ("Slot does not have valid content");
        }

        /// <summary>
        /// Copies the bytes after the first '|' into the caller's buffer when it is large enough,
        /// and otherwise into a new array of exactly the content length. With a reused buffer,
        /// bytes past the content keep whatever the caller's buffer held.
        /// </summary>
        protected byte[] readContentByteSlot(int slotIndex, byte[] data)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            byte delimiter = (byte)'|';
            byte[] rawData = slot.rawData;

            for (int i = 0; i < slot.Length; i++)
            {
                var c = rawData [i];
                if (c > 128)
                {
                    i++;
                    continue;
                }
                if (c == delimiter)
                {
                    slotPool.recycle (slot);
                    slotPool.recycle (backup);
                    int length = slot.Length - (i + 1);
                    if (length > data.Length)
                    {
                        data = new byte[length];
                    }
                    Array.Copy (slot.slot.rawData, i + 1, data, 0, length);
                    return data;
                }
            }
            throw new Exception ("Slot does not have valid content");
        }

        /// <summary>
        /// Returns the text before the first '|', which populateSlotMap uses as the slot's key
        /// path.
        /// </summary>
        protected string readContentKeySlot(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            byte delimiter = (byte)'|';
            byte[] data = slot.rawData;
            for (int i = 0; i < slot.Length; i++)
            {
                var c = data [i];
                if (c > 128)
                {
                    i++;
                    continue;
                }
                if (c == delimiter)
                {
                    slotPool.recycle (slot);
                    slotPool.recycle (backup);
                    return Encoding.UTF8.GetString (data, 0, i);
                }
            }
            throw new Exception ("Slot does not have valid key");
        }

        /// <summary>
        /// Verifies and, if needed, repairs a slot, then returns the primary copy unsplit. The
        /// caller recycles it.
        /// </summary>
        protected SlotInfo readRawSlot(int slotIndex)
        {
            SlotInfo slot = innerReadSlot (slotIndex);
            SlotInfo backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            if (!slot.isOK () || !backup.isOK ())
            {
                slot = tryRecovery (slotIndex);
            }
            slotPool.recycle (backup);
            return slot;
        }

        /// <summary>
        /// Encodes the text into a pooled buffer, hashes it, and writes identical copies to the
        /// primary slot and then to the backup slot.
        /// </summary>
        protected void writeSlot(int slotIndex, string allData)
        {
            SlotInfo slot = slotPool.get ();
            var byteLength = Encoding.UTF8.GetBytes (allData, 0, allData.Length, slot.rawData, 0);
            slot.Length = byteLength;
            // Data longer than 990 bytes (1024 minus 32 for the hash and 2 for the length) is
            // rejected before anything is written.
            if (slot.Length > SLOT_SIZE - 32 - 2)
            {
                throw new SecurityException ("data size is higher than the allowed: " + allData);
            }
            slot.Length = byteLength;
            slot.UpdateHashes ();
            innerWriteSlot (slotIndex, slot.hash, slot.rawData, slot.Length);
            innerWriteSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET, slot.hash, slot.rawData, slot.Length);
            slotPool.recycle (slot);
        }

        /// <summary>
        /// Rereads both copies and, for up to three rounds, copies the good one over the bad one
        /// and rereads. It returns as soon as both pass. When both copies fail, nothing is copied,
        /// so the three rounds only reread, and the call ends in SecurityException.
        /// </summary>
        protected SlotInfo tryRecovery(int slotIndex)
        {
            logger.DEBUG (LogCategory.HAL, "FOUND CORRUPTED SLOT ", slotIndex, ". Will try to recover.");

            int backupSlotIndex = slotIndex + SLOT_INDEX_BACKUP_OFFSET;

            var slot = innerReadSlot (slotIndex);
            var backup = innerReadSlot (backupSlotIndex);

            for (int tries = 0; tries < 3; tries++)
            {
                if (slot.isOK () && backup.isOK ())
                {
                    logger.DEBUG (LogCategory.HAL, "SLOT ", slotIndex, " RECOVERED");
                    slotPool.recycle (backup);
                    return slot;
                }
                if (slot.isOK () && !backup.isOK ())
                {
                    logger.DEBUG (LogCategory.HAL, "COPYING SLOT ", slotIndex, " AREA A TO B");
                    // The primary copy is good, so its stored hash, data and length overwrite the
                    // backup.
                    innerWriteSlot (backupSlotIndex, slot.slot.hash, slot.slot.rawData, slot.Length);
                }
                else if (!slot.isOK () && backup.isOK ())
                {
                    logger.DEBUG (LogCategory.HAL, "COPYING SLOT ", slotIndex, " AREA B TO A");
                    innerWriteSlot (slotIndex, backup.slot.hash, backup.slot.rawData, backup.Length);
                }

                slotPool.recycle (slot);
                slotPool.recycle (backup);

                slot = innerReadSlot (slotIndex);
                backup = innerReadSlot (slotIndex + SLOT_INDEX_BACKUP_OFFSET);
            }
            throw new SecurityException (string.Format ("CORRUPTED SLOT! FAILED TO RECOVER SLOT {0}", slotIndex));
        }

        /// <summary>
        /// The same wrapper as the other public calls: it locks the instance and runs the inner
        /// operation. A SecurityException flagged lockup first raises CorruptedStorageData with its
        /// path and is then rethrown. Any other exception is logged and rethrown as a
        /// SecurityException carrying the stack trace.
        /// </summary>
        public void set<T>(string path, SecureStorageKey key, T value)
        {
            lock (this)
            {
                try
                {
                    innerSet (path, key, value);
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION (LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Stores "path/name[/suffix]|value" as text. An unknown key path takes the next free slot,
        /// and a known one is overwritten in place.
        /// </summary>
        protected void innerSet<T>(string path, SecureStorageKey key, T value, string suffix = null)
        {
            string keyPath = (suffix == null) ? slotKey (path, key) : slotKey (path, key) + "/" + suffix;
            // The value becomes text through Convert.ToString and is read back through
            // convertFromStorageFormat, so only types that round-trip through text fit.
            string toStorage = keyPath + "|" + Convert.ToString (value);

            int assignedIndex;
            bool newKey = false;

            if (!slotMap.ContainsKey (keyPath))
            {
                assignedIndex = nextSlotIndex;
                newKey = true;
            }
            else
            {
                assignedIndex = slotMap [keyPath];
            }

            writeSlot (assignedIndex, toStorage);
            // Reading back straight after the write puts both copies through the hash check and
            // recovery, so a bad write surfaces here as an exception.
            SlotInfo info = readRawSlot (assignedIndex);
            slotPool.recycle (info);

            // The counter and the map are updated only after the data slot is written. An
            // interrupted write therefore leaves the new slot outside the range that
            // populateSlotMap scans.
            if (newKey)
            {
                nextSlotIndex++;
                writeSlot (NEXT_SLOT_INDEX, string.Format ("STORAGE_SLOT_INDEX|{0}", nextSlotIndex));
                slotMap.Add (keyPath, assignedIndex);
            }
        }

        /// <summary>
        /// Copies count bytes from offset into a new 32-byte array. A count above 32 makes
        /// Array.Copy throw.
        /// </summary>
        public byte[] extract(byte[] data, int offset, int count)
        {
            byte[] extracted = new byte[32];
            Array.Copy (data, offset, extracted, 0, count);
            return extracted;
        }

        protected string name(SecureStorageKey key)
        {
            return SecureStorageUtils.SecureStorageDict[(int)key];
        }

        protected string slotKey(string path, SecureStorageKey key)
        {
            return path + "/" + SecureStorageUtils.SecureStorageDict[(int)key];
        }

        /// <summary>
        /// Same lock and exception handling as set. A missing key is created with a default value
        /// before it is read.
        /// </summary>
        public T get<T>(string path, SecureStorageKey key)
        {
            lock (this)
            {
                try
                {
                    return innerGet<T> (path, key);
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        public string getString(string path, SecureStorageKey key)
        {
            lock (this)
            {
                try
                {
                    return innerGetString (path, key);
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// A missing key is first written with the default for T: 0 for numeric types and an empty
        /// string otherwise. Reading an unknown key therefore allocates a slot.
        /// </summary>
        protected T innerGet<T>(string path, SecureStorageKey key, string suffix = null)
        {
            string keyPath = (suffix == null) ? slotKey (path, key) : slotKey (path, key) + "/" + suffix;

            if (!slotMap.ContainsKey (keyPath))
            {
                createField<T> (path, key, suffix);
            }
            int assignedIndex = slotMap [keyPath];
            SlotInfo info = readSlot (assignedIndex);
            Type t = typeof(T);
            // data[1] is only the segment between the first and second '|', so a stored value
            // containing '|' comes back cut at that point.
            T val = (T)convertFromStorageFormat (t, info.slot.data [1]);
            slotPool.recycle (info);
            return val;
        }

        protected string innerGetString(string path, SecureStorageKey key, string suffix = null)
        {
            string keyPath = (suffix == null) ? slotKey (path, key) : slotKey (path, key) + "/" + suffix;

            if (!slotMap.ContainsKey (keyPath))
            {
                createField<string> (path, key, suffix);
            }
            int assignedIndex = slotMap [keyPath];
            return readContentStringSlot (assignedIndex);
        }

        /// <summary>
        /// Writes the default for T, replacing any existing value. Integer types store "0",
        /// floating types store Convert.ToString(0.0), and everything else stores an empty value.
        /// </summary>
        protected void createField<T>(string path, SecureStorageKey key, string suffix = null)
        {
            TypeCode tCode = Type.GetTypeCode (typeof(T));
            switch (tCode)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    innerSet (path, key, (long)0, suffix);
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    innerSet (path, key, (double)0, suffix);
                    break;
                default:
                    innerSet (path, key, "", suffix);
                    break;
            }
        }

        /// <summary>
        /// Double comes back as a double and Decimal as a decimal. Type codes not listed, such as Boolean or
        /// DateTime, throw.
        /// </summary>
        protected object convertFromStorageFormat(Type t, string value)
        {
            TypeCode tCode = Type.GetTypeCode (t);
            switch (tCode)
            {
                case TypeCode.Byte:
                    return Convert.ToByte (value);
                case TypeCode.SByte:
                    return Convert.ToSByte (value);
                case TypeCode.UInt16:
                    return Convert.ToUInt16 (value);
                case TypeCode.UInt32:
                    return Convert.ToUInt32 (value);
                case TypeCode.UInt64:
                    return Convert.ToUInt64 (value);
                case TypeCode.Int16:
                    return Convert.ToInt16 (value);
                case TypeCode.Int32:
                    return Convert.ToInt32 (value);
                case TypeCode.Int64:
                    return Convert.ToInt64 (value);
                case TypeCode.Double:
                    return Convert.ToDouble (value);
                case TypeCode.Decimal:
                    return Convert.ToDecimal (value);
                case TypeCode.Single:
                    return Convert.ToSingle (value);
                case TypeCode.String:
                    return value;
                default:
                    throw new SecurityException ("SECURE STORAGE CONVERSION ERROR: " + value);
            }
        }

        /// <summary>
        /// Returns the distinct path segments that sit one level below path among stored keys. For
        /// example, with path "a/b" (2 tokens), the key "a/b/c/d" splits into [a,b,c,d] and adds
        /// "c".
        /// </summary>
        public string[] list(string path)
        {
            lock (this)
            {
                try
                {
                    string[] keys = this.slotMap.Keys.ToArray ();
                    HashSet<string> paths = new HashSet<string> ();
                    var pathTokens = path.Split ('/');
                    foreach (string key in keys)
                    {
                        // This is a plain string prefix test, not a segment-boundary test.
                        if (key.StartsWith (path))
                        {
                            string nextKey = key.Split ('/') [pathTokens.Length];
                            paths.Add (nextKey);
                        }
                    }
                    return paths.ToArray<string> ();
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Reads, adds and writes while the lock is held. The nested get and set take the same lock
        /// again, which a Monitor allows for the owning thread. A missing key starts from 0.
        /// </summary>
        public long increment(string path, SecureStorageKey key, long increment)
        {
            lock (this)
            {
                try
                {
                    long v = get<long> (path, key);
                    v += increment;
                    set (path, key, v);
                    return v;
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Writes into numbered entries path/name/1 to path/name/limit, with the last-used number
        /// kept under the INDEX suffix. With limit 3, successive calls write to 1, 2, 3, 1, and so
        /// on. A new list starts at INDEX 0, so its first value goes to 1.
        /// </summary>
        public void setCircular(string path, SecureStorageKey key, string value, int limit)
        {
            lock (this)
            {
                try
                {
                    int index = currentCircularIndex (path, key);
                    index++;
                    if (index > limit)
                    {
                        index = 1;
                    }
                    // The value is stored before INDEX advances, so INDEX always points at an
                    // entry that has been written.
                    innerSet (path, key, value, Convert.ToString (index));
                    innerSet (path, key, index, "INDEX");
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        public int currentCircularIndex(string path, SecureStorageKey key)
        {
            lock (this)
            {
                try
                {
                    // A list that has never been written gets INDEX created as 0 here.
                    return innerGet<int> (path, key, "INDEX");
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns non-empty entries newest first: from the current index down to 1, then from
        /// limit down to current+1. With current 2 and limit 4, the order is 2, 1, 4, 3. Reading
        /// creates any missing entries as empty.
        /// </summary>
        public string[] getAllCircular(string path, SecureStorageKey key, int limit)
        {
            lock (this)
            {
                try
                {
                    string sKey = slotKey (path, key);
                    List<string> values = new List<string> ();
                    int currIndex = currentCircularIndex (path, key);
                    if (currIndex > 0)
                    {
                        for (int i = currIndex; i > 0; i--)
                        {
                            string val = innerGet<string> (path, key, Convert.ToString (i));
                            if (!string.IsNullOrEmpty(val))
                            {
                                values.Add (val);
                            }
                        }
                        for (int i = limit; i > currIndex; i--)
                        {
                            string val = innerGet<string> (path, key, Convert.ToString (i));
                            if (!string.IsNullOrEmpty(val))
                            {
                                values.Add (val);
                            }
                        }
                    }
                    return values.ToArray ();
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Counts the non-empty entries among 1 to limit. Unlike the other public calls, it does
        /// not catch or translate exceptions, and reading creates missing entries.
        /// </summary>
        public int countCircular(string path, SecureStorageKey key, int limit)
        {
            lock (this)
            {
                int count = 0;
                for (int i = 1; i <= limit; i++)
                {
                    string val = innerGet<string> (path, key, Convert.ToString (i));
                    if (!string.IsNullOrEmpty(val))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Resets one field to its type's default by overwriting it. The parameterless clear()
        /// instead wipes the whole storage.
        /// </summary>
        public void clear<T>(string path, SecureStorageKey key)
        {
            lock (this)
            {
                try
                {
                    createField<T> (path, key, null);
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs the check and repair over every slot in use. A slot whose copies cannot be repaired
        /// makes tryRecovery throw, and that exception reaches the caller rather than a return
        /// value.
        /// </summary>
        public bool isCorrupted()
        {
            for (int i = 0; i < nextSlotIndex; i++)
            {
                var info = checkSlotAndRecoverIfSomethingWrong (i);
                bool slotCorrect = info.isOK ();
                slotPool.recycle (info);
                if (slotCorrect == false)
                {
                    logger.ERROR (LogCategory.HAL, "FAILED TEST SLOT ", i);
                    return true;
                }
            }
            return false;
        }

        public void reset()
        {
        }

        public virtual void detach(bool waitForDispose = false)
        {
        }

        public abstract void clear();

        protected abstract SlotInfo innerReadSlot(int slotIndex);

        protected abstract void innerWriteSlot(int slotIndex, byte[] hash, byte[] rawData, int length);

        /// <summary>
        /// Delegate form of the lock and exception translation that each public call repeats
        /// inline.
        /// </summary>
        protected T synchronizedTryCatch<T>(Func<T> action)
        {
            lock (this)
            {
                try
                {
                    return action();
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        public bool isAttached { get { return true; } }

        /// <summary>
        /// Returns the next of the 128 buffers and wraps to the first after the last. A buffer is
        /// handed out again after 128 calls, so a caller must finish with it before then.
        /// </summary>
        protected byte[] getNextByteLengthVector()
        {
            var v = tempLengthVector [pos++];
            if (pos == tempLengthVector.Length)
            {
                pos = 0;
            }
            return v;
        }

        protected void initializeLengthVector()
        {
            for (int i = 0; i < tempLengthVector.Length; i++)
            {
                tempLengthVector [i] = new byte[2];
            }
        }

        public byte[] getBytes(string path, SecureStorageKey key, byte[] data)
        {
            lock (this)
            {
                try
                {
                    return innerGetBytes (path, key, data);
                }
                catch (SecurityException e)
                {
                    if (e.lockup)
                    {
                        eventManager.dispatch (IOEventType.CorruptedStorageData, e.corruptedPath);
                    }
                    throw e;
                }
                catch (Exception e)
                {
                    logger.EXCEPTION(LogCategory.HAL, e);
                    throw new SecurityException(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Like innerGetString, but copies the stored bytes after '|' into the caller's buffer, as
        /// readContentByteSlot describes.
        /// </summary>
        protected byte[] innerGetBytes(string path, SecureStorageKey key, byte[] data, string suffix = null)
        {
            string keyPath = (suffix == null) ? slotKey (path, key) : slotKey (path, key) + "/" + suffix;

            if (!slotMap.ContainsKey (keyPath))
            {
                createField<string> (path, key, suffix);
            }
            int assignedIndex = slotMap [keyPath];
            return readContentByteSlot(assignedIndex, data);
        }
    }
}
