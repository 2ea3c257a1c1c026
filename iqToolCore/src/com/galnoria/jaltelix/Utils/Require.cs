using System;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Checks a condition that data read or written must meet.
    /// </summary>
    public static class Require
    {
        /// <summary>
        /// Throws when the condition does not hold. The message is built only then.
        /// </summary>
        /// <param name="condition">Condition that must be true.</param>
        /// <param name="message">Builds the text of the exception.</param>
        /// <exception cref="InvalidOperationException">If <paramref name="condition"/> is false.</exception>
        public static void That(bool condition, Func<string> message)
        {
            if (!condition)
                throw new InvalidOperationException(message());
        }
    }
}
