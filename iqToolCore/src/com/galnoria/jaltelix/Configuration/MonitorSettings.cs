/*
 * Holds the monitor settings that are serialized to XML: a trace folder path and the SavePd2File
 * flag. A static constructor computes the default folder once, CreateDefault uses it, and Clone
 * returns a shallow copy.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.Configuration
{
    [Serializable]
    [XmlRoot]
    public class MonitorSettings : ICloneable
    {
        /// <summary>
        /// Computed once per process in the static constructor, so every CreateDefault call gets
        /// the same path.
        /// </summary>
        private static readonly string _defaultWorkingDirectory;

        public const string MonitorWorkingDirectoryAdditionalPath = @"iqMonitor\Workspace";

        static MonitorSettings()
        {
            // Appends the relative workspace path to the current user's roaming ApplicationData
            // folder.
            _defaultWorkingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                MonitorWorkingDirectoryAdditionalPath);
        }

        [XmlElement]
        public string TracePathFolder { get; set; }

        [XmlElement]
        public bool SavePd2File { get; set; }

        /// <summary>
        /// Создает объект конфигурации со значениями по умолчанию
        /// </summary>
        /// <returns>Объект конфигурации со значениями по умолчанию</returns>
        public static MonitorSettings CreateDefault()
        {
            return new MonitorSettings()
            {
                TracePathFolder = _defaultWorkingDirectory,
                SavePd2File = false
            };
        }

        /// <summary>
        /// Копирует объект
        /// </summary>
        /// <returns>Копия текущего объекта</returns>
        public object Clone()
        {
            // A shallow copy is enough here because a string is immutable and a bool is a value
            // type.
            return MemberwiseClone();
        }
    }
}
