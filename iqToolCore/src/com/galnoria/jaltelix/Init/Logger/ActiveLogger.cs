using System;
using System.IO;

namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// The program's log. Every entry goes to the log file once <see cref="Configure"/> has set one;
    /// Debug, Warning and Error entries also go to <see cref="UILogger"/>.
    /// </summary>
    public static class ActiveLogger
    {
        private static readonly object _fileLock = new object();
        private static string _logFilePath;
        private static IUILogger _uiLogger = new IQ2UILoggerDisable();

        /// <summary>
        /// Gets or sets the log shown to the user. Null sets an <see cref="IQ2UILoggerDisable"/>, so it is never null.
        /// </summary>
        public static IUILogger UILogger
        {
            get { return _uiLogger; }
            set { _uiLogger = value ?? new IQ2UILoggerDisable(); }
        }

        /// <summary>
        /// Applies the configuration: with <see cref="IQ2LoggerConfiguration.IsFileLog"/> set, entries are
        /// appended to the given file from now on, otherwise no file is written.
        /// </summary>
        /// <param name="configuration">Logger configuration.</param>
        /// <param name="logFilePath">Path of the log file.</param>
        public static void Configure(IQ2LoggerConfiguration configuration, string logFilePath)
        {
            lock (_fileLock)
            {
                _logFilePath = configuration.IsFileLog ? logFilePath : null;
            }
        }

        /// <summary>
        /// Logs a trace entry, to the file only.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        public static void Trace(ModuleName module, string message)
        {
            WriteToFile("TRACE", module, message, null);
        }

        /// <summary>
        /// Logs a debug entry.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        public static void Debug(ModuleName module, string message)
        {
            WriteToFile("DEBUG", module, message, null);
            UILogger.Debug(module, message);
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        /// <param name="exception">Exception behind the warning, or null.</param>
        public static void Warning(ModuleName module, string message, Exception exception = null)
        {
            WriteToFile("WARNING", module, message, exception);
            UILogger.Warning(module, message, exception);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="module">Module writing the entry.</param>
        /// <param name="message">Text of the entry.</param>
        /// <param name="exception">Exception behind the error, or null.</param>
        public static void Error(ModuleName module, string message, Exception exception = null)
        {
            WriteToFile("ERROR", module, message, exception);
            UILogger.Error(module, message, exception);
        }

        /// <summary>
        /// Formats one entry, e.g. "2024-05-01 12:00:00.000 DEBUG [IQMaster] text".
        /// </summary>
        internal static string FormatEntry(string level, ModuleName module, string message, Exception exception)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, module, message);
            return exception == null ? entry : entry + " " + exception.Message;
        }

        private static void WriteToFile(string level, ModuleName module, string message, Exception exception)
        {
            lock (_fileLock)
            {
                if (_logFilePath == null)
                    return;

                string entry = FormatEntry(level, module, message, null);
                if (exception != null)
                    entry += Environment.NewLine + exception;
                File.AppendAllText(_logFilePath, entry + Environment.NewLine);
            }
        }
    }
}
