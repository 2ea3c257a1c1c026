using System;
using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Conversions between numbers or text and bytes. Numbers are written and read least significant byte first.
    /// </summary>
    public static class ByteConversionExtensions
    {
        /// <summary>
        /// Writes the value as 2 bytes, least significant first: 0x1234 gives 34 12.
        /// </summary>
        /// <param name="value">Value to write.</param>
        /// <returns>The bytes.</returns>
        public static IList<byte> AsByteList(this ushort value)
        {
            return new List<byte> { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>
        /// Writes the value as 4 bytes, least significant first: 0x12345678 gives 78 56 34 12.
        /// </summary>
        /// <param name="value">Value to write.</param>
        /// <returns>The bytes.</returns>
        public static IList<byte> AsByteList(this uint value)
        {
            return new List<byte> { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        /// <summary>
        /// Reads up to 2 bytes, least significant first: 34 12 gives 0x1234.
        /// </summary>
        /// <param name="bytes">Bytes to read.</param>
        /// <returns>The value.</returns>
        /// <exception cref="ArgumentException">If there are more than 2 bytes.</exception>
        public static ushort AsUInt16(this IEnumerable<byte> bytes)
        {
            return (ushort)AsUnsigned(bytes, 2);
        }

        /// <summary>
        /// Reads up to 4 bytes, least significant first: 56 34 12 gives 0x123456.
        /// </summary>
        /// <param name="bytes">Bytes to read.</param>
        /// <returns>The value.</returns>
        /// <exception cref="ArgumentException">If there are more than 4 bytes.</exception>
        public static uint AsUInt32(this IEnumerable<byte> bytes)
        {
            return AsUnsigned(bytes, 4);
        }

        /// <summary>
        /// Turns each byte into the character with the same code, U+0000 to U+00FF.
        /// </summary>
        /// <param name="bytes">Bytes to convert.</param>
        /// <returns>One character per byte.</returns>
        public static string AsStringUTF16PerByte(this IEnumerable<byte> bytes)
        {
            return new string(bytes.Select(b => (char)b).ToArray());
        }

        private static uint AsUnsigned(IEnumerable<byte> bytes, int maxLength)
        {
            uint result = 0;
            int count = 0;
            foreach (byte b in bytes)
            {
                if (count == maxLength)
                    throw new ArgumentException(string.Format("More than {0} bytes for the value", maxLength));
                result |= (uint)b << (8 * count);
                count++;
            }

            return result;
        }
    }
}
