/*
 * Reads and writes values as JSON text files through System.Text.Json, addressed by plain paths.
 */
using System;
using System.IO;
using System.Text.Json;

namespace org.ElvoMex.Tools.Internal
{
    // Small JSON files (properties and lists).
    public static class DataSaver
    {
        public static string CombineEndPoint(string folder, string fileName)
        {
            return Path.Combine(folder, fileName);
        }

        public static bool IsExists(string path)
        {
            return File.Exists(path);
        }

        public static T Load<T>(string path)
        {
            try
            {
                // Any failure, such as a missing file or malformed JSON, gives default instead of
                // an exception.
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                return default;
            }
        }

        public static void Save<T>(T data, string path)
        {
            // Missing parent folders are created first; unlike Load, Save lets IO and
            // serialization errors through.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(data));
        }

        public static void Remove(string path)
        {
            // File.Delete does nothing for an absent file, but throws if its folder is missing.
            File.Delete(path);
        }
    }
}
