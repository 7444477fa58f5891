namespace com.telbeno.common.utils
{
    /// <summary>
    /// A byte array from ByteArrayPool and how many of its bytes hold data.
    /// </summary>
    public struct ByteArraySpan
    {
        public byte[] array;
        public int actualLength;
    }
}
