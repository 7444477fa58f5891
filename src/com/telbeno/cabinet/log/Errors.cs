/*
 * Record types for two storage errors. One is a checksum mismatch that keeps the expected and the
 * found checksum. The other is a secure-storage failure with a text description. Both constructors
 * with arguments stamp the local time.
 */
using System;

namespace com.telbeno.cabinet.log
{

public class InvalidChecksumError
{
    public int id;
    public string expectedChecksum;
    public string fileChecksum;
    public DateTime timestamp;

    public InvalidChecksumError() {
        
    }

    public InvalidChecksumError(string expectedChecksum, string fileChecksum) {
        this.expectedChecksum = expectedChecksum;
        this.fileChecksum = fileChecksum;
        this.timestamp = DateTime.Now;        
    }
}

public struct SecureStorageError
{
    public int id;
    public string description;
    public DateTime timestamp;

    public SecureStorageError(string description) {
        this.description = description;
        this.timestamp = DateTime.Now;
        // A struct constructor has to assign every field, so id is set to 0 here.
        this.id = 0;
    }

}

}
