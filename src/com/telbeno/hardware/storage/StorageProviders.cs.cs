namespace com.telbeno.hardware.storage
{
  public interface IStorageProvider
  {
    void initialize(ByteSecureStorage.ByteStorageConfig config);

    /**
     * Read buffer 
     * @return byte[] that contains the data, null if failed
     */
    byte[] read(int offset, int count);

    /**
     * Read buffer
     * @return byte[] that contains the data, null if failed
     */
    byte[] read(int offset, int count, byte[] buffer);

    /**
     * Write buffer
     */
    void write(int offset, byte[] data);
    /// <summary>
    /// Takes an explicit count, unlike write, so only part of data needs to be written.
    /// </summary>
    void writeRange(int offset, byte[] data, int count);

    /**
     * @return true if null filled data
     */
    bool isClean();

    /**
     * Should write zero to all regions
     */
    void clear();

    /**
     * Free any allocate resource
     */
    void close();
  }
}
