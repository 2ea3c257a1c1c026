/*
 * Groups the connection, parser and monitor settings under one XML root, along with a constant
 * file name. CreateDefault fills all three parts with new default objects. Clone copies the outer
 * object and then replaces each part with the result of that part's own Clone.
 */
using System;
using System.Xml.Serialization;
using com.galnoria.jaltelix.DataTypes.Configurations.Monitor;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;

namespace com.galnoria.jaltelix.Configuration
{
    [Serializable]
    [XmlRoot]
    public class SystemConfiguration : ICloneable
    {
        public const string SystemConfigurationFilePath = "SystemConfiguration.config";

        [XmlElement]
        public GadgetConnectionConfiguration ConnectionConfiguration { get; set; }

        [XmlElement]
        public MonitorParserConfiguration MonitorParserConfiguration { get; set; }

        [XmlElement]
        public MonitorSettings Settings { get; set; }

        public static SystemConfiguration CreateDefault() =>
            new SystemConfiguration()
            {
                ConnectionConfiguration = new GadgetConnectionConfiguration(),
                MonitorParserConfiguration = new MonitorParserConfiguration(),
                Settings = MonitorSettings.CreateDefault()
            };

        /// <summary>
        /// Копирует объект 
        /// </summary>
        /// <returns>Копия текущего объекта</returns>
        public object Clone()
        {
            // MemberwiseClone copies only the references, so without the next three lines the copy
            // and the original would share the same part objects.
            var cloneConfig = (SystemConfiguration) MemberwiseClone();

            // All three parts must be non-null, as CreateDefault guarantees; if any part is null,
            // this line throws NullReferenceException.
            cloneConfig.ConnectionConfiguration = (GadgetConnectionConfiguration) ConnectionConfiguration.Clone();
            cloneConfig.MonitorParserConfiguration = (MonitorParserConfiguration) MonitorParserConfiguration.Clone();
            cloneConfig.Settings = (MonitorSettings) Settings.Clone();

            return cloneConfig;
        }
    }
}
