using System;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Conversions of numbers to the enum type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Enum type.</typeparam>
    public static class EnumUtil<T> where T : struct, Enum
    {
        /// <summary>
        /// Converts the number to the enum member with that value.
        /// </summary>
        /// <param name="value">Number to convert.</param>
        /// <returns>The member.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If no member of <typeparamref name="T"/> has the value.</exception>
        public static T DefinedCast(int value)
        {
            var result = (T)Enum.ToObject(typeof(T), value);
            if (!Enum.IsDefined(typeof(T), result))
                throw new ArgumentOutOfRangeException(nameof(value), value, string.Format("{0} has no member with value {1}", typeof(T).Name, value));

            return result;
        }
    }
}
