namespace ProtocolHelper.TypeExtensions
{
    /// <summary>
    /// Extensions of the byte array used when a reply is read one byte at a time.
    /// </summary>
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Returns a new array holding the bytes of array followed by value.
        /// </summary>
        public static byte[] Append(this byte[] array, byte value)
        {
            var result = new byte[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = value;
            return result;
        }
    }
}
