using System;
using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Extension methods for sequences and lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Tells whether the sequence is null or has no element.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <param name="source">Sequence to check.</param>
        /// <returns><c>true</c> if the sequence is null or empty.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Copies a range of elements, as <see cref="List{T}.GetRange"/> does.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <param name="list">Source list.</param>
        /// <param name="index">Index of the first element.</param>
        /// <param name="count">Number of elements.</param>
        /// <returns>A new list with the elements.</returns>
        /// <exception cref="ArgumentException">If the range is not inside the list.</exception>
        public static IList<T> GetRange<T>(this IList<T> list, int index, int count)
        {
            return new List<T>(list).GetRange(index, count);
        }

        /// <summary>
        /// Removes a range of elements from the list itself, as <see cref="List{T}.RemoveRange"/> does.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <param name="list">List to change.</param>
        /// <param name="index">Index of the first element.</param>
        /// <param name="count">Number of elements.</param>
        /// <exception cref="ArgumentException">If the range is not inside the list; the list is then unchanged.</exception>
        public static void RemoveRange<T>(this IList<T> list, int index, int count)
        {
            if (index < 0 || count < 0 || list.Count - index < count)
                throw new ArgumentException("Index and count do not denote a range of elements in the list.");

            for (int i = 0; i < count; i++)
            {
                list.RemoveAt(index);
            }
        }
    }
}
