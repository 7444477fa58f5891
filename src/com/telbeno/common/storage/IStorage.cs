/*
 * Storage device addressed by a path plus a SecureStorageKey. It holds typed values, strings,
 * bytes and listings, counters whose increment returns a long, and circular entries bounded by a
 * caller-given limit, plus a corruption check and an open call. SecurityExceptionType has two
 * kinds, STORAGE and HARDWARE.
 */
using com.telbeno.common.hal;
using com.telbeno.common.meters;

namespace com.telbeno.common.storage {
    public enum SecurityExceptionType {
        STORAGE,
        HARDWARE
    }

    public interface IStorage : HALInterface {
        void set<T>(string path, SecureStorageKey key, T value);
        T get<T>(string path, SecureStorageKey key);
        string getString(string path, SecureStorageKey key);
        byte[] getBytes(string path, SecureStorageKey key, byte[] data);
        string[] list(string path);

        long increment(string path, SecureStorageKey key, long increment);

        void setCircular(string path, SecureStorageKey key, string value, int limit);
        int currentCircularIndex(string path, SecureStorageKey key);
        string[] getAllCircular(string path, SecureStorageKey key, int limit);
        int countCircular(string path, SecureStorageKey key, int limit);
        void clear<T>(string path, SecureStorageKey key);
        void clear();

        bool isCorrupted();
        
        void open();
    }
    
}
