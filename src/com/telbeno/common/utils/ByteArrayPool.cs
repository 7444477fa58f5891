namespace com.telbeno.common.utils
{
    /// <summary>
    /// Hands out the byte buffers that StringUtil encodes into.
    /// </summary>
    public static class ByteArrayPool
    {
        public static byte[] getArray(int minimumSize)
        {
            return new byte[minimumSize];
        }
    }
}
