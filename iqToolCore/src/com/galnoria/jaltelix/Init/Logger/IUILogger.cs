using System;

namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// Log shown to the user, <see cref="ActiveLogger.UILogger"/>.
    /// </summary>
    public interface IUILogger
    {
        /// <summary>
        /// Logs a debug entry.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        void Debug(ModuleName module, string message);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        /// <param name="exception">Exception behind the warning, or null.</param>
        void Warning(ModuleName module, string message, Exception exception = null);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        /// <param name="exception">Exception behind the error, or null.</param>
        void Error(ModuleName module, string message, Exception exception = null);
    }
}
