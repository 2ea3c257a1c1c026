using System.IO;
using System.Xml.Serialization;

namespace com.galnoria.jaltelix.Utils
{
    /// <summary>
    /// Reads and writes objects as XML files.
    /// </summary>
    public static class GenericSerialization
    {
        /// <summary>
        /// Reads an object from an XML file.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="defaultValue">Returned when the file does not exist.</param>
        /// <param name="path">Path of the XML file.</param>
        /// <returns>The object read, or <paramref name="defaultValue"/>.</returns>
        /// <exception cref="System.InvalidOperationException">If the file content is not a valid <typeparamref name="T"/>.</exception>
        public static T DeserializeFromFile<T>(T defaultValue, string path)
        {
            if (!File.Exists(path))
                return defaultValue;

            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes an object to an XML file, replacing the file.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="value">Object to write.</param>
        /// <param name="path">Path of the XML file.</param>
        public static void SerializeToXml<T>(T value, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
