using System;
using System.Collections;
using System.Collections.Generic;

namespace com.galnoria.jaltelix.DataTypes
{
    /// <summary>
    /// Exception for conversion problems in the IOLDataType classes.
    /// </summary>
    [Serializable]
    public class IOLDataConversionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IOLDataConversionException"/> class.
        /// </summary>
        public IOLDataConversionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IOLDataConversionException"/> class with a message.
        /// </summary>
        /// <param name="message">String containing Exception message.</param>
        public IOLDataConversionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Conversion methods for IOLDataType classes.
    /// </summary>
    public static class IOLDataTypeExtensions
    {
        /// <summary>
        /// BitArray extension method converting bit array to list of bytes.
        /// </summary>
        /// <param name="bits">BitArray to convert to byte list.</param>
        /// <returns>List of bytes.</returns>
        public static List<byte> ToByteArray(this BitArray bits)
        {
            // Rounds up, so 9 bits need 2 bytes; the unused high bits of the last byte stay 0.
            int numBytes = bits.Count / 8;
            if (bits.Count % 8 != 0) numBytes++;

            var bytes = new byte[numBytes];
            int byteIndex = 0, bitIndex = 0;

            for (int i = 0; i < bits.Count; i++)
            {
                // Bit i goes to byte i/8 at bit i%8, least significant first. With bits 0 and 9
                // set, the result is 01 02, the layout BitArray(byte[]) reads.
                if (bits[i])
                    bytes[byteIndex] |= (byte)(1 << bitIndex);

                bitIndex++;
                if (bitIndex == 8)
                {
                    bitIndex = 0;
                    byteIndex++;
                }
            }

            return new List<byte>(bytes);
        }

        /// <summary>
        /// Iterates List and aplies action to every element.
        /// </summary>
        /// <typeparam name="T">Type of element in List.</typeparam>
        /// <param name="source">The List to iterate.</param>
        /// <param name="action">Action to Apply to each member in the List.</param>
        public static void Map<T>(this List<T> source, Action<T> action)
        {
            // A null list or action is a silent no-op, not an exception. The list must not change
            // during the loop, or the enumerator throws.
            if (source == null || action == null)
                return;

            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Converts the List of one type through action to the List of another type.
        /// </summary>
        /// <typeparam name="T1">Input type.</typeparam>
        /// <typeparam name="T2">Output type.</typeparam>
        /// <param name="source">Source List</param>
        /// <param name="action">Convrsion function</param>
        /// <returns>The converted List</returns>
        public static List<T2> Convert<T1, T2>(this List<T1> source, Conversion<T1, T2> action)
        {
            // Null input gives null, not an empty list, so callers must check the result.
            if (source == null || action == null)
                return null;

            var result = new List<T2>();
            foreach (T1 item in source)
            {
                result.Add(action(item));
            }

            return result;
        }

        /// <summary>
        /// Creates the byte array of the given length with all elements set to emptyVal.
        /// </summary>
        /// <param name="length">The length of the new array</param>
        /// <param name="emptyVal">Value to set each element to</param>
        /// <returns>The new array</returns>
        public static byte[] CreateEmptyByteArray(int length, byte emptyVal)
        {
            // A negative length throws OverflowException from the array allocation, and zero gives
            // an empty array.
            var bytes = new byte[length];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = emptyVal;

            return bytes;
        }
    }
}
