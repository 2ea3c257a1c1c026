/*
 * Keeps the program's system configuration in memory and saves it to an XML file beside the
 * assembly. ReadSystemConfig loads the file, passing a default configuration, and on any exception
 * writes a new default file instead. Each section writer replaces one part of SystemConfig and
 * then saves the whole object through WriteSystemConfig, which serializes first and then stores a
 * clone. Call ReadSystemConfig or WriteSystemConfig before any section writer, because the section
 * writers dereference SystemConfig.
 */
using System;
using System.IO;

using com.galnoria.jaltelix.Configuration;
using com.galnoria.jaltelix.DataTypes.Configurations.Monitor;
using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.Core
{
    /// <summary>
    /// Logic initialization class
    /// </summary>
    public static class Initializator
    {
        /// <summary>
        /// Resolved once, when the type is initialized, by joining the assembly folder with the
        /// configuration file's relative path.
        /// </summary>
        private static readonly string SystemConfigurationFullFilePath = Path.Combine (global::com.galnoria.jaltelix.Utils.Utils.GetAssemblyPath (), SystemConfiguration.SystemConfigurationFilePath);
        private static ModuleName _currentModule = ModuleName.Initialization;

        /// <summary>
        /// System configuration class
        /// </summary>
        public static SystemConfiguration SystemConfig { get; set; }

        /// <summary>
        /// Reading system configuration from configuration file
        /// </summary>
        public static void ReadSystemConfig ()
        {
            ActiveLogger.Debug (_currentModule, "Reading system configuration file: " + SystemConfigurationFullFilePath);
            try
            {
                SystemConfig = GenericSerialization.DeserializeFromFile<SystemConfiguration> (SystemConfiguration.CreateDefault (), SystemConfigurationFullFilePath);
                // A file with no Settings element yields null Settings, so defaults are filled in
                // to keep Settings non-null after a successful read.
                if (SystemConfig.Settings == null)
                {
                    SystemConfig.Settings = MonitorSettings.CreateDefault ();
                }
            }
            catch (Exception exception)
            {
                ActiveLogger.Warning (_currentModule, "Cannot read system configuration: ", exception);
                // The default configuration overwrites the unreadable file and also becomes
                // SystemConfig; if this write throws as well, the exception propagates and
                // SystemConfig keeps its earlier value.
                WriteSystemConfig (SystemConfiguration.CreateDefault ());
            }
        }

        /// <summary>
        /// Writing system configuration to configuration file
        /// </summary>
        public static void WriteSystemConfig (SystemConfiguration systemConfig)
        {
            ActiveLogger.Debug (_currentModule, "Writing system configuration file: " + SystemConfigurationFullFilePath);
            ActiveLogger.Trace (_currentModule, systemConfig.ToString ());

            GenericSerialization.SerializeToXml (systemConfig, SystemConfigurationFullFilePath);
            // Stores the result of Clone rather than the caller's object; because serialization
            // runs first, a failed write leaves SystemConfig unchanged.
            SystemConfig = (SystemConfiguration)systemConfig.Clone ();
        }

        /// <summary>
        /// Saves the current SystemConfig, which WriteSystemConfig then replaces with a clone of
        /// itself.
        /// </summary>
        private static void writeSystemConfig ()
        {
            WriteSystemConfig (SystemConfig);
        }

        /// <summary>
        /// Write connection configuration
        /// </summary>
        /// <param name="connectionConfiguration">connection configuration</param>
        public static void WriteConnectionConfiguration (IGadgetConnectionConfiguration connectionConfiguration)
        {
            ActiveLogger.Debug (_currentModule, "Update connection configuration system configuration");
            // An argument that is not ICloneable, or whose clone is not a
            // GadgetConnectionConfiguration, throws InvalidCastException here before anything is
            // saved.
            SystemConfig.ConnectionConfiguration = (GadgetConnectionConfiguration)((ICloneable)connectionConfiguration).Clone ();
            writeSystemConfig ();
        }

        /// <summary>
        /// write Monitor parser configuration
        /// </summary>
        /// <param name="configuration">configuration</param>
        public static void WriteMonitorParserConfiguration (MonitorParserConfiguration configuration)
        {
            ActiveLogger.Debug (_currentModule, "Update monitor parser configuration");
            SystemConfig.MonitorParserConfiguration = (MonitorParserConfiguration)configuration.Clone ();
            writeSystemConfig ();
        }

        /// <summary>
        /// write Monitor setting configuration
        /// </summary>
        /// <param name="setting">setting</param>
        public static void WriteMonitorSettingsConfiguration (MonitorSettings setting)
        {
            ActiveLogger.Debug (_currentModule, "Update monitor setting configuration");
            // Unlike the other section writers, this stores the given object itself rather than a
            // clone.
            SystemConfig.Settings = setting;
            writeSystemConfig ();
        }
    }
}
