// Stand-in for the absent host platform: the JSON files in which the stand-ins keep the user's
// keyboard-order keys and ladder options between runs.
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace Hevo.Util
{
    internal static class JsonFile
    {
        /// <summary>The object kept in the file, or null when there is none or it can't be read.</summary>
        internal static T Read<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine($"{path} not read: {ex.Message}");
                return null;
            }
        }

        internal static void Write(string path, object value)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.WriteLine($"{path} not written: {ex.Message}");
            }
        }
    }
}
