using System;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Checks of arguments and conditions that throw when the check fails.
    /// </summary>
    public static class ExceptionalVerify
    {
        /// <summary>
        /// Throws when the value is null.
        /// </summary>
        /// <param name="value">Value to check.</param>
        /// <param name="message">Text of the exception.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="value"/> is null.</exception>
        public static void NullArgument(object value, string message)
        {
            if (value == null)
                throw new ArgumentNullException(null, message);
        }

        /// <summary>
        /// Throws when the condition does not hold.
        /// </summary>
        /// <param name="condition">Condition that must be true.</param>
        /// <param name="message">Text of the exception.</param>
        /// <exception cref="ArgumentException">If <paramref name="condition"/> is false.</exception>
        public static void True(bool condition, string message)
        {
            if (!condition)
                throw new ArgumentException(message);
        }
    }
}
