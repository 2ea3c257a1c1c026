using System.IO;
using System.Windows;
using com.galnoria.jaltelix.Core;
using com.galnoria.jaltelix.Init.Logger;

namespace com.galnoria.jaltelix.Utils.ExtensionMethods
{
    /// <summary>
    /// Start-up of a WPF program: its folder, its log and the system configuration.
    /// </summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// Gets or sets the folder of the program; the log file is written there. Set it before
        /// <see cref="InitializeUiApplication"/>.
        /// </summary>
        public static string ApplicationFolder { get; set; }

        /// <summary>
        /// Configures the log, with the file "&lt;applicationName&gt;.log" in <see cref="ApplicationFolder"/>,
        /// and reads the system configuration; a failure to read it is shown over the main window.
        /// </summary>
        /// <param name="mainWindow">Main window of the program.</param>
        /// <param name="applicationName">Name of the program, used as the log file name.</param>
        /// <param name="loggerConfiguration">Logger configuration.</param>
        public static void InitializeUiApplication(Window mainWindow, string applicationName, IQ2LoggerConfiguration loggerConfiguration)
        {
            ActiveLogger.Configure(loggerConfiguration, Path.Combine(ApplicationFolder, applicationName + ".log"));
            PropertyHelper.UIAction(mainWindow, "Cannot read system configuration", Initializator.ReadSystemConfig);
        }
    }
}
