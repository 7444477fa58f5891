/*
 * Persistence wrappers that each bind one setting name to a backing store and expose it as a typed
 * Value property, plus == and != operators that compare that Value against a raw value. There are
 * four kinds of backing store: the general Cabinet.persister key/value store, the
 * hardware-settings registry key, the general settings registry key (both obtained from
 * RegistryUtils), and Cabinet.HAL.storage under the "MODEL" section with a SecureStorageKey. The
 * HAL-backed wrappers also mirror what they read and write into Cabinet.persister. Most wrappers
 * keep an in-memory copy, so reads after the first one or after a write skip the store. remove()
 * clears both the store entry and the in-memory state, so the next read reloads.
 */
using System;
using System.Collections.Generic;
using com.telbeno.common.meters;
using com.telbeno.common.utils;
using com.telbeno.cabinet;
using Microsoft.Win32;
using System.Linq;

namespace com.telbeno.cabinet.io
{
    /// <summary>
    /// Holds no members of its own; it serves only as a container for the nested persistence types
    /// below.
    /// </summary>
    public class Persistence
    {
        /// <summary>
        /// Common base that stores the setting name each subclass reads and writes under.
        /// </summary>
        public abstract class BasePersistence
        {
            public BasePersistence(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Key under which the value is looked up in whichever store the subclass uses.
            /// </summary>
            protected string name;

            /// <summary>
            /// By default the key is deleted from Cabinet.persister. The registry-backed subclasses
            /// override this to delete from their registry key instead.
            /// </summary>
            public virtual void remove()
            {
                Cabinet.persister.remove(name);
            }
        }

        /// <summary>
        /// A string-valued setting that can also carry a JSON-serialized object through toObject
        /// and fromObject; where the string is kept is left to the subclass.
        /// </summary>
        public abstract class StringPersistence : BasePersistence
        {
            public StringPersistence(string name) : base(name) { }

            public abstract string Value { get; set; }

            /// <summary>
            /// True when Value is null or "". Each call goes through the subclass getter, so it may
            /// hit the store.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return string.IsNullOrEmpty(Value);
                }
            }

            /// <summary>
            /// Deserializes the current string with JsonUtils. Whether an empty or missing Value
            /// yields null or throws depends on JsonUtils.
            /// </summary>
            public T toObject<T>()
            {
                return JsonUtils.fromJson<T>(Value);
            }

            /// <summary>
            /// Serializes obj to JSON and assigns it through the Value setter, so the result is
            /// written to the subclass's store straight away.
            /// </summary>
            public void fromObject(object obj)
            {
                Value = JsonUtils.toJson(obj);
            }
        }

        /// <summary>
        /// Keeps a JSON-serialized object of type T in the hardware-settings registry key. A
        /// missing value reads as the JSON "{}".
        /// </summary>
        public class PersistedInPilotSettingsHardwareRegistryObject<T> : BasePersistence where T : class
        {
            private RegistryKey cachedHydraKey;

            private T _value;
            public PersistedInPilotSettingsHardwareRegistryObject(string name) : base(name) { }

            public T Value
            {
                get
                {
                    // The registry key is opened lazily on first use and reused afterwards;
                    // remove() resets it to null so it is opened again.
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                    // Only a value assigned through the setter is held in memory. Until one is
                    // assigned, every read deserializes the registry string again and returns a
                    // new instance.
                    if (_value != null)
                        return _value;

                    // A missing registry value falls back to "{}", which deserializes to an object
                    // with default fields and not to null.
                    return JsonUtils.fromJson<T>((string)cachedHydraKey.GetValue(name, "{}"));
                }
                set
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                    _value = value;
                    // The registry value is written as a JSON string on every assignment, even
                    // when the value is unchanged.
                    cachedHydraKey.SetValue(name, JsonUtils.toJson(value));
                }
            }

            /// <summary>
            /// DeleteValue with false does not throw when the value is absent, so calling remove
            /// twice is harmless.
            /// </summary>
            public override void remove()
            {
                if (cachedHydraKey == null)
                    cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                cachedHydraKey.DeleteValue(name, false);
                // Dropping the key and the in-memory value makes the next access reopen the key
                // and read the registry again.
                cachedHydraKey = null;
                _value = null;
            }
        }

        /// <summary>
        /// A plain string kept in the hardware-settings registry key, exposed through
        /// StringPersistence so that JSON helpers and IsEmpty work on it.
        /// </summary>
        public class PersistedInPilotSettingsHardwareRegistryString : StringPersistence
        {
            private RegistryKey cachedHydraKey;

            private string _value;
            public PersistedInPilotSettingsHardwareRegistryString(string name) : base(name) { }

            public override string Value
            {
                get
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                    // A non-empty string assigned earlier is returned without touching the
                    // registry. Assigning null or "" does not stop the registry from being read
                    // again on the next access.
                    if (!string.IsNullOrEmpty(_value))
                        return _value;

                    // A missing value reads as "". The cast assumes the registry value is a
                    // string.
                    return (string)cachedHydraKey.GetValue(name, "");
                }
                set
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                    _value = value;
                    cachedHydraKey.SetValue(name, value);
                }
            }

            /// <summary>
            /// Compares the current Value, which may be read from the registry, with val using
            /// ordinary string equality.
            /// </summary>
            public static bool operator ==(PersistedInPilotSettingsHardwareRegistryString persistentString, string val) => persistentString.Value == val;
            public static bool operator !=(PersistedInPilotSettingsHardwareRegistryString persistentString, string val) => persistentString.Value != val;


            /// <summary>
            /// Deletes the registry value and clears the in-memory copy, so a later read returns ""
            /// until something new is set.
            /// </summary>
            public override void remove()
            {
                if (cachedHydraKey == null)
                    cachedHydraKey = RegistryUtils.getTelbeNoHardwareSettings();

                cachedHydraKey.DeleteValue(name, false);
                cachedHydraKey = null;
                _value = null;
            }
        }

        /// <summary>
        /// A string kept in the general settings registry key. When toCache is false, every read
        /// goes to the registry and nothing is served from memory.
        /// </summary>
        public class PersistedInPilotSettingsRegistryString : BasePersistence
        {
            private RegistryKey cachedHydraKey;

            private string _value;
            /// <summary>
            /// Chosen at construction and never changed afterwards; it decides whether reads and
            /// writes also keep _value.
            /// </summary>
            private bool _toCache;
            public PersistedInPilotSettingsRegistryString(string name, bool toCache = false) : base(name)
            {
                _toCache = toCache;
            }

            public string Value
            {
                get
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                    // With caching on, only a non-empty cached string short-circuits. An empty
                    // string is read from the registry again on each access.
                    if (_toCache && !string.IsNullOrEmpty(_value))
                        return _value;

                    // _value is refreshed on every uncached read even when toCache is false, but
                    // it is only returned from memory when toCache is true.
                    _value = (string)cachedHydraKey.GetValue(name, "");
                    return _value;
                }
                set
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                    cachedHydraKey.SetValue(name, value);
                    // The registry is written before the cache is updated, so if SetValue throws,
                    // the cached value stays as it was.
                    if (_toCache)
                        _value = value;
                }
            }

            public static bool operator ==(PersistedInPilotSettingsRegistryString persistentString, string val) => persistentString.Value == val;
            public static bool operator !=(PersistedInPilotSettingsRegistryString persistentString, string val) => persistentString.Value != val;


            public override void remove()
            {
                if (cachedHydraKey == null)
                    cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                cachedHydraKey.DeleteValue(name, false);
                cachedHydraKey = null;
                _value = null;
            }
        }

        /// <summary>
        /// A boolean kept in the general settings registry key as the text produced by
        /// Convert.ToString, for example "True" or "False".
        /// </summary>
        public class PersistedInPilotSettingsRegistryBoolean : BasePersistence
        {
            private RegistryKey cachedHydraKey;

            private bool _value;
            private bool _toCache;
            /// <summary>
            /// Records whether _value currently reflects the registry, either after a read or after
            /// a write made with caching on.
            /// </summary>
            private bool cached;
            /// <summary>
            /// If the registry value does not exist, the constructor writes defaultValue so the key
            /// is always present afterwards. If it does exist and caching is on, the constructor
            /// reads it once to fill the cache.
            /// </summary>
            public PersistedInPilotSettingsRegistryBoolean(string name, bool defaultValue = false, bool toCache = false) : base(name)
            {
                _toCache = toCache;
                _value = defaultValue;
                // exists() opens the registry key as a side effect, so the key is ready before
                // Value is touched.
                if (!exists())
                {
                    Value = defaultValue;
                    return;
                }

                // Reading Value here sets cached = true, so later reads are served from memory.
                if (toCache)
                    _value = Value;
            }

            public bool Value
            {
                get
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                    // Without caching, every read goes back to the registry even after a write.
                    if (_toCache && cached)
                        return _value;

                    // A missing value parses from "false". Text such as "True" written by the
                    // setter parses back to true.
                    _value = Convert.ToBoolean(cachedHydraKey.GetValue(name, "false"));
                    cached = true;                    
                    return _value;
                }
                set
                {
                    if (cachedHydraKey == null)
                        cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                    if (_toCache)
                    {
                        // With caching on, writing the value already held is skipped. For example,
                        // setting true twice writes the registry only once.
                        if (cached && value == _value)
                            return;

                        cached = true;
                        _value = value;
                    }

                    // When toCache is false, the registry is written on every assignment.
                    cachedHydraKey.SetValue(name, Convert.ToString(value));
                }
            }

            /// <summary>
            /// Lists every value name under the key and checks for this name. The check is
            /// case-sensitive, as Contains is used on the name array.
            /// </summary>
            public bool exists()
            {
                if (cachedHydraKey == null)
                    cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                return cachedHydraKey.GetValueNames().Contains(name);
            }

            /// <summary>
            /// Reads Value, which can hit the registry, and compares it with val.
            /// </summary>
            public static bool operator ==(PersistedInPilotSettingsRegistryBoolean persistentString, bool val) => persistentString.Value == val;
            public static bool operator !=(PersistedInPilotSettingsRegistryBoolean persistentString, bool val) => persistentString.Value != val;


            public override void remove()
            {
                if (cachedHydraKey == null)
                    cachedHydraKey = RegistryUtils.getTelbeNoSettings();

                cachedHydraKey.DeleteValue(name, false);
                cachedHydraKey = null;
                // Only the cache flag is reset. _value keeps its old content, but the next read
                // ignores it and reloads from the registry.
                cached = false;
            }
        }

        /// <summary>
        /// A string kept in Cabinet.persister. After the first read or any write it is always
        /// served from memory.
        /// </summary>
        public class PersistedInRegistryString : BasePersistence
        {
            private bool cached;
            private string _value;
            public PersistedInRegistryString(string name) : base(name) { }

            public string Value
            {
                get
                {
                    // Once cached, changes made to the same key by other code or other instances
                    // are not seen.
                    if (cached)
                        return _value;

                    // A missing key reads as "".
                    _value = Cabinet.persister.load(name, "");
                    cached = true;
                    return _value;
                }
                set
                {
                    _value = value;
                    cached = true;
                    Cabinet.persister.save(name, value);
                }
            }

            public static bool operator ==(PersistedInRegistryString persistentString, string val) => persistentString.Value == val;
            public static bool operator !=(PersistedInRegistryString persistentString, string val) => persistentString.Value != val;

            /// <summary>
            /// Deletes the key and forces the next read to reload, which then yields "" unless
            /// something writes the key again.
            /// </summary>
            public override void remove()
            {
                Cabinet.persister.remove(name);
                cached = false;
            }
        }

        /// <summary>
        /// A float kept in Cabinet.persister as text, produced by float.ToString and read back with
        /// float.Parse, both using the current culture.
        /// </summary>
        public class PersistedInRegistryFloat : BasePersistence
        {
            private bool cached;
            private float _value;
            public PersistedInRegistryFloat(string name, float? val = null) : base(name)
            {
                // The initial value is written only when the key is missing, so an existing stored
                // value is never overwritten by the constructor.
                if (val.HasValue && !Cabinet.persister.hasKey(name))
                    Value = val.Value;
            }

            public float Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // A missing key parses from "0". Text that is not a number throws a
                    // FormatException from float.Parse.
                    _value = float.Parse(Cabinet.persister.load(name, "0"));
                    cached = true;
                    return _value;
                }
                set
                {
                    _value = value;
                    // The in-memory value is set before saving, so a failing save leaves memory
                    // ahead of the store.
                    Cabinet.persister.save(name, value.ToString());
                    cached = true;
                }
            }

            public static bool operator ==(PersistedInRegistryFloat persistentFloat, float val) => persistentFloat.Value == val;
            public static bool operator !=(PersistedInRegistryFloat persistentFloat, float val) => persistentFloat.Value != val;


            public override void remove()
            {
                base.remove();
                cached = false;
            }
        }

        /// <summary>
        /// An object of type T kept in Cabinet.persister as JSON and cached after the first load or
        /// write.
        /// </summary>
        public class PersistedInRegistryObject<T> : BasePersistence where T : class
        {
            private T _value;
            private bool cached;
            public PersistedInRegistryObject(string name) : base(name) { }

            public T Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // A missing key deserializes from "{}", which gives an object with default
                    // fields rather than null.
                    _value = JsonUtils.fromJson<T>(Cabinet.persister.load(name, "{}"));
                    cached = true;
                    return _value;
                }
                set
                {
                    _value = value;
                    Cabinet.persister.save(name, JsonUtils.toJson(value));
                    cached = true;
                }
            }

            /// <summary>
            /// Because T is constrained to class, this compares references, so two equal-looking
            /// objects compare unequal.
            /// </summary>
            public static bool operator ==(PersistedInRegistryObject<T> persistentString, T val) => persistentString.Value == val;
            public static bool operator !=(PersistedInRegistryObject<T> persistentString, T val) => persistentString.Value != val;


            public override void remove()
            {
                base.remove();
                cached = false;
            }
        }

        /// <summary>
        /// An integer kept in Cabinet.persister as decimal text and cached after the first load or
        /// write.
        /// </summary>
        public class PersistedInRegistryInteger : BasePersistence
        {
            private bool cached;
            private int _value;
            public PersistedInRegistryInteger(string name) :
                base(name) { }

            /// <summary>
            /// Writes defaultValue only when the key is absent and primes the cache with it. If the
            /// key exists, nothing is loaded until the first read.
            /// </summary>
            public PersistedInRegistryInteger(string name, int defaultValue) : base(name)
            {
                if (!Cabinet.persister.hasKey(name))
                {
                    Cabinet.persister.save(name, defaultValue.ToString());
                    _value = defaultValue;
                    cached = true;
                }
            }

            /// <summary>
            /// The read, add and write run under a lock on this instance, so concurrent increments
            /// through the same object do not lose updates; other instances on the same key are not
            /// covered by the lock.
            /// </summary>
            public int incrementAndGetValue()
            {
                lock (this)
                {
                    // For example, a stored "4" is read as 4, saved as "5", and then 5 is returned
                    // from the cache.
                    Value = Value + 1;
                    return Value;
                }
            }

            public int Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // A missing key converts from "0".
                    _value = Convert.ToInt32(Cabinet.persister.load(name, "0"));
                    cached = true;
                    return _value;
                }
                set
                {
                    Cabinet.persister.save(name, value.ToString());
                    _value = value;
                    cached = true;
                }
            }

            public static bool operator ==(PersistedInRegistryInteger persistentString, int val) => persistentString.Value == val;
            public static bool operator !=(PersistedInRegistryInteger persistentString, int val) => persistentString.Value != val;

            public override void remove()
            {
                base.remove();
                cached = false;
            }
        }

        /// <summary>
        /// A long kept in Cabinet.persister as decimal text and cached after the first load or
        /// write; a missing key reads as 0.
        /// </summary>
        public class PersistedInRegistryLong : BasePersistence
        {
            private bool cached;
            private long _value;
            public PersistedInRegistryLong(string name) : base(name) { }

            public long Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // Convert.ToInt64 throws on text that is not an integer.
                    _value = Convert.ToInt64(Cabinet.persister.load(name, "0"));
                    cached = true;
                    return _value;
                }
                set
                {
                    Cabinet.persister.save(name, value.ToString());
                    _value = value;
                    cached = true;
                }
            }

            public static bool operator ==(PersistedInRegistryLong persistentLong, long val) => persistentLong.Value == val;
            public static bool operator !=(PersistedInRegistryLong persistentLong, long val) => persistentLong.Value != val;

            public override void remove()
            {
                base.remove();
                cached = false;
            }
        }

        /// <summary>
        /// A boolean kept in Cabinet.persister as bool.ToString text ("True" or "False") and cached
        /// after the first load or write.
        /// </summary>
        public class PersistedInRegistryBool : BasePersistence
        {
            private bool cached;
            private bool _value;

            public PersistedInRegistryBool(string name) : base(name) { }

            /// <summary>
            /// When the key is missing, defaultValue is saved and cached. Otherwise the stored
            /// value is loaded right away, so the first read comes from memory.
            /// </summary>
            public PersistedInRegistryBool(string name, bool defaultValue) : base(name)
            {
                if (!Cabinet.persister.hasKey(name))
                {
                    cached = true;
                    _value = defaultValue;
                    Cabinet.persister.save(name, defaultValue.ToString());
                    return;
                }

                // The getter fills both _value and cached, so this assignment only repeats what
                // the getter already stored.
                _value = Value;
            }

            public bool Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // A missing key parses from "false".
                    _value = Convert.ToBoolean(Cabinet.persister.load(name, "false"));
                    cached = true;
                    return _value;
                }
                set
                {
                    cached = true;
                    _value = value;
                    Cabinet.persister.save(name, value.ToString());
                }
            }
            public static bool operator ==(PersistedInRegistryBool persistentString, bool val) => persistentString.Value == val;
            public static bool operator !=(PersistedInRegistryBool persistentString, bool val) => persistentString.Value != val;

            public override void remove()
            {
                base.remove();
                cached = false;
            }
        }

        /// <summary>
        /// A long whose authoritative copy is in HAL storage. Every read and write goes to HAL
        /// storage, and the persister copy only mirrors it.
        /// </summary>
        public class PersistedInNVRAMandRegistryLong : BasePersistence
        {
            private SecureStorageKey key;
            public PersistedInNVRAMandRegistryLong(string name, SecureStorageKey key) : base(name)
            {
                this.key = key;
            }

            public long Value
            {
                get
                {
                    // Nothing is cached, so each access queries HAL storage.
                    var serverString = Cabinet.HAL.storage.get<string>("MODEL", key);
                    // The persister copy is rewritten only when it differs from what HAL storage
                    // returned, which keeps writes to a minimum when the two already agree.
                    if (!Cabinet.persister.load(name, "").Equals(serverString))
                        Cabinet.persister.save(name, serverString);

                    // The result comes from the HAL string, not from the persister copy.
                    return Convert.ToInt64(serverString);
                }
                set
                {
                    var newString = value.ToString();
                    // HAL storage is written first and the persister second, in the same order the
                    // getter uses to treat HAL as the source.
                    Cabinet.HAL.storage.set("MODEL", key, newString);
                    Cabinet.persister.save(name, newString);
                }
            }

            public static bool operator ==(PersistedInNVRAMandRegistryLong persistentString, long val) => persistentString.Value == val;
            public static bool operator !=(PersistedInNVRAMandRegistryLong persistentString, long val) => persistentString.Value != val;

            /// <summary>
            /// Clears the persister key and then the HAL entry.
            /// </summary>
            public override void remove()
            {
                base.remove();
                Cabinet.HAL.storage.clear<string>("MODEL", key);
            }
        }

        /// <summary>
        /// A boolean whose authoritative copy is in HAL storage, mirrored into Cabinet.persister,
        /// with the last value seen kept to skip redundant writes.
        /// </summary>
        public class PersistedInNVRAMandRegistryBool : BasePersistence
        {
            private SecureStorageKey key;
            private bool cachedValue;
            private bool cached;
            public PersistedInNVRAMandRegistryBool(string name, SecureStorageKey key) : base(name)
            {
                this.key = key;
            }

            /// <summary>
            /// Wraps both get and set in a lock on this instance. Plain Value access takes no lock.
            /// </summary>
            public bool ThreadSafeValue
            {
                get
                {
                    lock (this)
                        return Value;
                }
                set
                {
                    lock (this)
                        Value = value;
                }
            }
            public bool Value
            {
                get
                {
                    var serverValue = Cabinet.HAL.storage.get<string>("MODEL", key);
                    // A null or empty HAL value is treated as "false".
                    serverValue = string.IsNullOrEmpty(serverValue) ? "false" : serverValue;

                    // After the first access the cached bool's text stands in for the persister
                    // copy. For example, HAL "True" with cachedValue true gives "True" == "True",
                    // so no save is made.
                    var storedValue = cached ? cachedValue.ToString() : Cabinet.persister.load(name, "false");

                    // The comparison is case-sensitive, so HAL text "true" against a cached "True"
                    // still triggers a save to the persister.
                    if (!storedValue.Equals(serverValue))
                        Cabinet.persister.save(name, serverValue);

                    // HAL text that is neither true nor false makes Convert.ToBoolean throw. By
                    // then the persister may already hold that text.
                    cachedValue = Convert.ToBoolean(serverValue);
                    cached = true;
                    return cachedValue;
                }
                set
                {
                    // Skips both writes when the value matches what was last read or written.
                    // Before the first access, the write always happens.
                    if (cached && value == cachedValue)
                        return;

                    var newString = value.ToString();
                    Cabinet.HAL.storage.set("MODEL", key, newString);
                    Cabinet.persister.save(name, newString);
                    cachedValue = value;
                    cached = true;
                }
            }

            public static bool operator ==(PersistedInNVRAMandRegistryBool persistentString, bool val) => persistentString.Value == val;
            public static bool operator !=(PersistedInNVRAMandRegistryBool persistentString, bool val) => persistentString.Value != val;

            public override void remove()
            {
                base.remove();
                Cabinet.HAL.storage.clear<string>("MODEL", key);
            }
        }

        /// <summary>
        /// A string whose authoritative copy is in HAL storage, mirrored into Cabinet.persister.
        /// After the first mismatch or write, the mirror is compared against the cached copy
        /// instead of being reloaded.
        /// </summary>
        public class PersistedInNVRAMandRegistryString : BasePersistence
        {
            private SecureStorageKey key;
            private string cachedValue;
            private bool cached;

            public PersistedInNVRAMandRegistryString(string name, SecureStorageKey key) : base(name)
            {
                this.key = key;
            }

            public string Value
            {
                get
                {
                    var serverValue = Cabinet.HAL.storage.get<string>("MODEL", key);
                    // Once cached, cachedValue is used in place of the persister copy, so changes
                    // made to the persister by other code are not seen here.
                    var storedValue = cached ? cachedValue : Cabinet.persister.load(name, "");

                    // storedValue is never null when the persister returns its "" default, but a
                    // null HAL value always differs from it and gets saved.
                    if (!storedValue.Equals(serverValue))
                    {
                        Cabinet.persister.save(name, serverValue);
                        cachedValue = serverValue;
                        cached = true;
                    }

                    // The HAL value is returned even when the persister copy matched, so HAL stays
                    // the source of truth.
                    return serverValue;
                }
                set
                {
                    Cabinet.HAL.storage.set("MODEL", key, value);
                    Cabinet.persister.save(name, value);
                    cachedValue = value;
                    cached = true;
                }
            }

            public static bool operator ==(PersistedInNVRAMandRegistryString persistentString, string val) => persistentString.Value == val;
            public static bool operator !=(PersistedInNVRAMandRegistryString persistentString, string val) => persistentString.Value != val;

            public override void remove()
            {
                base.remove();
                Cabinet.HAL.storage.clear<string>("MODEL", key);
            }
        }

        /// <summary>
        /// An object of type T kept as JSON in HAL storage and mirrored into Cabinet.persister.
        /// Both the JSON text and the deserialized object are cached, and every access locks this
        /// instance.
        /// </summary>
        public class PersistedInNVRAMandRegistryObject<T> : BasePersistence where T : class
        {
            private SecureStorageKey key;
            private T cachedObject;
            private string cachedObjectString;
            public PersistedInNVRAMandRegistryObject(string name, SecureStorageKey key) : base(name)
            {
                this.key = key;
            }

            public T Value
            {
                get
                {
                    lock (this)
                    {
                        // HAL storage is read on every get. The cached object is still reused
                        // below when one exists.
                        var serverString = Cabinet.HAL.storage.getString("MODEL", key);
                        // The persister is read only when no JSON text is cached yet and the
                        // cached text differs from what HAL returned. In every other case the
                        // cached text stands in for the persister copy.
                        var storedString = String.IsNullOrEmpty(cachedObjectString) && cachedObjectString != serverString ? Cabinet.persister.load(name, "") : cachedObjectString;

                        cachedObjectString = storedString;
                        if (!storedString.Equals(serverString))
                        {
                            Cabinet.persister.save(name, serverString);
                            cachedObjectString = serverString;
                        }
                        // Empty HAL content yields null, since T is a class.
                        if (String.IsNullOrEmpty(serverString))
                            return default(T);

                        // Once deserialized or assigned, cachedObject is returned without
                        // reparsing serverString.
                        if (cachedObject != null)
                            return cachedObject;

                        cachedObject = JsonUtils.fromJson<T>(serverString);
                        return cachedObject;
                    }
                }
                set
                {
                    lock (this)
                    {
                        // Assigning null stores "" in both stores, which later reads back as null.
                        var serverString = value == null ? "" : JsonUtils.toJson<T>(value);
                        Cabinet.HAL.storage.set("MODEL", key, serverString);
                        Cabinet.persister.save(name, serverString);
                        cachedObject = value;
                        cachedObjectString = serverString;
                    }
                }
            }

            /// <summary>
            /// Read-modify-write through the getter and setter. Each of those locks separately, so
            /// the whole update does not run under one lock.
            /// </summary>
            public void Update(Func<T, T> action)
            {
                Value = action.Invoke(Value);
            }

            public static bool operator ==(PersistedInNVRAMandRegistryObject<T> persisted, T val) => persisted.Value == val;
            public static bool operator !=(PersistedInNVRAMandRegistryObject<T> persisted, T val) => persisted.Value != val;

            public override void remove()
            {
                base.remove();
                Cabinet.HAL.storage.clear<string>("MODEL", key);
            }
        }

        /// <summary>
        /// Wraps the list in an object so the JSON root is an object with an items field rather
        /// than a bare array.
        /// </summary>
        [Serializable]
        public class ListWrapper<T>
        {
            public List<T> items = new List<T>();
        }

        /// <summary>
        /// A list of T kept in Cabinet.persister as JSON inside a ListWrapper and cached after the
        /// first load or write.
        /// </summary>
        public class PersistedInRegistryList<T> : BasePersistence where T : class
        {
            private List<T> _value;
            private bool cached;

            public PersistedInRegistryList(string name) : base(name) { }

            public List<T> Value
            {
                get
                {
                    if (cached)
                        return _value;

                    // A missing key deserializes from "{}". A null wrapper or null items both fall
                    // back to an empty list, so Value never returns null.
                    var wrapper = JsonUtils.fromJson<ListWrapper<T>>(Cabinet.persister.load(name, "{}"));
                    _value = wrapper?.items ?? new List<T>();
                    cached = true;
                    return _value;
                }
                set
                {
                    // Assigning null stores and caches an empty list.
                    _value = value ?? new List<T>();
                    var wrapper = new ListWrapper<T>
                    {
                        items = _value
                    };

                    Cabinet.persister.save(name, JsonUtils.toJson(wrapper));
                    cached = true;
                }
            }

            /// <summary>
            /// Mutates the cached list in place and then reassigns it, which is what writes the
            /// change to the persister.
            /// </summary>
            public void Add(T item)
            {
                var list = Value;
                list.Add(item);
                Value = list;
            }

            /// <summary>
            /// Removes the first matching item, as List.Remove does; if nothing matches, the list
            /// is saved again unchanged.
            /// </summary>
            public void Remove(T item)
            {
                var list = Value;
                list.Remove(item);
                Value = list;
            }

            /// <summary>
            /// Clears the stored key and drops the cached list, so the next read reloads from the
            /// persister.
            /// </summary>
            public override void remove()
            {
                base.remove();
                cached = false;
                _value = null;
            }

            /// <summary>
            /// Compares the list references, not their contents.
            /// </summary>
            public static bool operator ==(PersistedInRegistryList<T> persistedList, List<T> val) => persistedList.Value == val;
            public static bool operator !=(PersistedInRegistryList<T> persistedList, List<T> val) => persistedList.Value != val;
        }
    }
}
