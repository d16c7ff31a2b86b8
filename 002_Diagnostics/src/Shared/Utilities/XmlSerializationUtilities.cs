using System.IO;
using System.Xml.Serialization;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// Reads and writes objects as XML files.
    /// </summary>
    public static class XmlSerializationUtilities
    {
        /// <summary>
        /// Reads an object from an XML file; a missing or unreadable file throws.
        /// </summary>
        public static T FromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T) new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes an object to an XML file, replacing the file.
        /// </summary>
        public static void ToFile<T>(T value, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
