using System;
using System.Collections.ObjectModel;

namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// Keeps log entries as text lines for a list view. Entries are added on the calling thread,
    /// so a view bound to <see cref="LogItems"/> must be fed from its own thread.
    /// </summary>
    public class IQ2UILogger : IUILogger
    {
        /// <summary>
        /// Gets the entries, oldest first.
        /// </summary>
        public ObservableCollection<string> LogItems { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Logs an information entry.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        public void Info(ModuleName module, string message)
        {
            LogItems.Add(ActiveLogger.FormatEntry("INFO", module, message, null));
        }

        /// <inheritdoc />
        public void Debug(ModuleName module, string message)
        {
            LogItems.Add(ActiveLogger.FormatEntry("DEBUG", module, message, null));
        }

        /// <inheritdoc />
        public void Warning(ModuleName module, string message, Exception exception = null)
        {
            LogItems.Add(ActiveLogger.FormatEntry("WARNING", module, message, exception));
        }

        /// <inheritdoc />
        public void Error(ModuleName module, string message, Exception exception = null)
        {
            LogItems.Add(ActiveLogger.FormatEntry("ERROR", module, message, exception));
        }

        /// <summary>
        /// Removes all entries.
        /// </summary>
        public void Clear()
        {
            LogItems.Clear();
        }

        /// <summary>
        /// Returns all entries, one per line.
        /// </summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine, LogItems);
        }
    }
}
