// Stand-in for the absent host platform: the XML files of the host's resource managers
// (Flight.ResourceManagers). XmlHelper writes a named XML file into a folder, and the extensions
// turn an object into XML text and read a named file back into an object.
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Flight.ResourceManagers
{
    public static class XmlHelper
    {
        /// <summary>The path of the named XML file in the folder.</summary>
        public static string GetXmlPath(string directory, string name) => Path.Combine(directory, name + ".xml");

        /// <summary>Writes the XML text to the named file in the folder, creating the folder.</summary>
        public static void WriteXml(string directory, string name, string xml)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(GetXmlPath(directory, name), xml ?? string.Empty, Encoding.UTF8);
        }
    }

    public static class XmlExtensions
    {
        /// <summary>The object as XML text.</summary>
        public static string XmlSerialize<T>(this T value)
        {
            var serializer = new XmlSerializer(value?.GetType() ?? typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>Reads the named XML file of the folder as a T; default when the file is missing or not such XML.</summary>
        public static T XmlDeserialize<T>(this string directory, string name)
        {
            var path = XmlHelper.GetXmlPath(directory, name);
            if (!File.Exists(path)) return default(T);
            try
            {
                using (var reader = File.OpenText(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
        }
    }
}
