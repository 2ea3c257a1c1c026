using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Assembly location and the hex text form of byte lists.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Gets the folder of this assembly.
        /// </summary>
        /// <returns>Full path of the folder.</returns>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(typeof(Utils).Assembly.Location);
        }

        /// <summary>
        /// Writes bytes as two uppercase hex digits each, separated by spaces, e.g. 01 AB gives "01 AB".
        /// </summary>
        /// <param name="bytes">Bytes to write.</param>
        /// <returns>The text; null for a null list and "" for an empty one.</returns>
        public static string getByteStringFromByteArray(this IList<byte> bytes)
        {
            if (bytes == null)
                return null;

            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Reads the text written by <see cref="getByteStringFromByteArray"/>: hex bytes separated by white space.
        /// </summary>
        /// <param name="byteString">Text to read.</param>
        /// <returns>The bytes; null for null text, and an empty list for blank text or text with a token that is not a hex byte.</returns>
        public static List<byte> parseByteStringToByteArray(this string byteString)
        {
            if (byteString == null)
                return null;

            var result = new List<byte>();
            foreach (string token in byteString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                byte value;
                if (!byte.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                    return new List<byte>();
                result.Add(value);
            }

            return result;
        }
    }
}
