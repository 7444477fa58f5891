/*
 * Checks CommonMeter over an in-memory IStorage. Cabinet meters must be stored under the
 * CommonMeter.COMMON_METERS path as long values, and game meters are kept per game and id.
 * getGames lists games from storage paths, so it also finds a game written straight into storage
 * that the meter instance never saw. A last test checks that SecureStorageUtils names every
 * SecureStorageKey by its enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.telbeno.common.io;
using com.telbeno.common.meters;
using com.telbeno.common.storage;
using Xunit;

namespace Program.Tests.Common
{
    public class MeterTests
    {
        /// <summary>Storage in memory, holding values by path and key as the secure storage does.</summary>
        class MemoryStorage : IStorage
        {
            /// <summary>
            /// Maps a path to its keys' values; public so tests can read what a meter stored.
            /// </summary>
            public readonly Dictionary<string, Dictionary<SecureStorageKey, object>> paths = new Dictionary<string, Dictionary<SecureStorageKey, object>>();

            /// <summary>
            /// Creates a path's dictionary on first write; get does not go through here, so reading
            /// never adds a path.
            /// </summary>
            Dictionary<SecureStorageKey, object> at(string path)
            {
                if (!paths.TryGetValue(path, out var values)) paths[path] = values = new Dictionary<SecureStorageKey, object>();
                return values;
            }

            public void set<T>(string path, SecureStorageKey key, T value) => at(path)[key] = value;
            /// <summary>
            /// A missing path or key gives default(T), such as 0 for long; the cast unboxes, so a
            /// value stored as long read as int would throw InvalidCastException.
            /// </summary>
            public T get<T>(string path, SecureStorageKey key) => paths.TryGetValue(path, out var values) && values.TryGetValue(key, out var v) ? (T)v : default;
            /// <summary>
            /// Reads the current value, 0 when absent, adds and stores it: an absent key
            /// incremented by 500 becomes 500.
            /// </summary>
            public long increment(string path, SecureStorageKey key, long increment)
            {
                var value = get<long>(path, key) + increment;
                set(path, key, value);
                return value;
            }
            /// <summary>
            /// Lists the distinct next segments of paths under path: with GAME/poker/3 and
            /// GAME/bingo/7 stored, list("GAME") gives poker and bingo and list("GAME/poker") gives
            /// 3; path itself is not listed.
            /// </summary>
            public string[] list(string path) =>
                paths.Keys.Where(p => p.StartsWith(path + "/")).Select(p => p.Substring(path.Length + 1).Split('/')[0]).Distinct().ToArray();

            /// <summary>
            /// These members throw, so a test that reaches any of them fails.
            /// </summary>
            public string getString(string path, SecureStorageKey key) => throw new NotSupportedException();
            public byte[] getBytes(string path, SecureStorageKey key, byte[] data) => throw new NotSupportedException();
            public void setCircular(string path, SecureStorageKey key, string value, int limit) => throw new NotSupportedException();
            public int currentCircularIndex(string path, SecureStorageKey key) => throw new NotSupportedException();
            public string[] getAllCircular(string path, SecureStorageKey key, int limit) => throw new NotSupportedException();
            public int countCircular(string path, SecureStorageKey key, int limit) => throw new NotSupportedException();
            public void clear<T>(string path, SecureStorageKey key) => at(path).Remove(key);
            public void clear() => paths.Clear();
            public bool isCorrupted() => false;
            public void open() { }
            public Type configClass => typeof(object);
            public object selectedConfigItem => null;
            public void initialize(IOEventManager eventManager, object configs) { }
            public void attach() { }
            public bool isAttached => true;
            public void reset() { }
            public void detach(bool waitForDispose = false) { }
        }

        [Fact]
        public void CabinetMetersAreSetIncrementedAndReadUnderCommon()
        {
            var storage = new MemoryStorage();
            IMeterAPI meters = new CommonMeter();
            meters.initialize(storage);

            meters.setMeterValue(SecureStorageKey.CREDITS, 1000);
            meters.incrementMeterValue(SecureStorageKey.CREDITS, 500);
            meters.incrementMeterValue(SecureStorageKey.BV_TOTAL_COUNT_500, 1);

            Assert.Equal(1500, meters.getMeterValue(SecureStorageKey.CREDITS));
            Assert.Equal(1, meters.getMeterValue(SecureStorageKey.BV_TOTAL_COUNT_500));
            // Compared with 1500L: the storage must hold the value boxed as a long.
            Assert.Equal(1500L, storage.paths[CommonMeter.COMMON_METERS][SecureStorageKey.CREDITS]);
        }

        [Fact]
        public void GameMetersAreKeptPerGameAndIdAndListedFromStorage()
        {
            var storage = new MemoryStorage();
            IMeterAPI meters = new CommonMeter();
            meters.initialize(storage);
            meters.increaseGameMeter("poker", "3", SecureStorageKey.GAME_METER_VALUE_PLAYED, 200);
            meters.increaseGameMeter("poker", "3", SecureStorageKey.GAME_METER_VALUE_PLAYED, 300);
            meters.setGameMeter("slots", "1", SecureStorageKey.GAME_METER_COUNT_WON, 2);

            Assert.Equal(500, meters.getGameMeter("poker", "3", SecureStorageKey.GAME_METER_VALUE_PLAYED));
            // An id never written reads as 0 rather than failing.
            Assert.Equal(0, meters.getGameMeter("poker", "4", SecureStorageKey.GAME_METER_VALUE_PLAYED));
            Assert.True(meters.hasGameMeter("poker", "3"));
            Assert.False(meters.hasGameMeter("poker", "4"));

            // A game stored before this instance is listed by getGames but not in its cache.
            storage.set("GAME/bingo/7", SecureStorageKey.GAME_METER_WAGER, 10L);
            var games = meters.getGames();
            Assert.Equal(new[] { "3" }, games["poker"]);
            Assert.Equal(new[] { "7" }, games["bingo"]);
            // bingo came from storage directly, so hasGameMeter does not see it even though
            // getGames lists it.
            Assert.False(meters.hasGameMeter("bingo", "7"));
        }

        [Fact]
        public void EverySecureStorageKeyHasItsOwnName()
        {
            foreach (SecureStorageKey key in Enum.GetValues(typeof(SecureStorageKey)))
            {
                // The name table is keyed by each key's int value; every key must be present and
                // named as its enum name.
                Assert.True(SecureStorageUtils.SecureStorageDict.TryGetValue((int)key, out var name), key + " has no name");
                Assert.Equal(key.ToString(), name);
            }
        }
    }
}
