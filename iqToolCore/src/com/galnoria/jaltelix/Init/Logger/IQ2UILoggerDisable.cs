using System;

namespace com.galnoria.jaltelix.Init.Logger
{
    /// <summary>
    /// UI log that drops every entry, for programs without a log view.
    /// </summary>
    public class IQ2UILoggerDisable : IUILogger
    {
        /// <inheritdoc />
        public void Debug(ModuleName module, string message)
        {
        }

        /// <inheritdoc />
        public void Warning(ModuleName module, string message, Exception exception = null)
        {
        }

        /// <inheritdoc />
        public void Error(ModuleName module, string message, Exception exception = null)
        {
        }
    }
}
