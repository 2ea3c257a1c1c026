using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Tells whether the text is null or empty.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns><c>true</c> if the text is null or "".</returns>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Splits the text into pieces of the given length from the start; the last piece may be shorter.
        /// For example "0x1A2B" in pieces of 2 gives "0x", "1A", "2B".
        /// </summary>
        /// <param name="text">Text to split.</param>
        /// <param name="chunkSize">Length of a piece.</param>
        /// <returns>The pieces in order.</returns>
        public static IEnumerable<string> SplitToChunks(this string text, int chunkSize)
        {
            for (int i = 0; i < text.Length; i += chunkSize)
            {
                yield return text.Substring(i, System.Math.Min(chunkSize, text.Length - i));
            }
        }

        /// <summary>
        /// Turns each character into one byte holding its low 8 bits, with no text encoding.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>One byte per character.</returns>
        public static List<byte> AsByteListNoEncoding(this string text)
        {
            return text.Select(c => (byte)c).ToList();
        }

        /// <summary>
        /// Keeps only letters, digits, '.', '_' and '-'.
        /// </summary>
        /// <param name="text">Text to clean.</param>
        /// <returns>The text without other characters.</returns>
        public static string RemoveSpecialCharacters(this string text)
        {
            return new string(text.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-').ToArray());
        }
    }
}
