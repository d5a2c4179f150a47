/*
 * Keeps one random key per device in a JSON file, making a new one when the file is absent or
 * unreadable or holds an empty key.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Internal;

namespace org.ElvoMex.Tools.Utils
{
    // The device's persistent key, kept in Cfg.PathInfoFolder.
    public static class KeyUtils
    {
        private static string KeyPath => DataSaver.CombineEndPoint(Cfg.PathInfoFolder, "device.key");

        public static byte[] GetOrGenerateDeviceKey()
        {
            var key = DataSaver.IsExists(KeyPath) ? DataSaver.Load<byte[]>(KeyPath) : null;
            if (key == null || key.Length == 0)
            {
                // A new key is a fresh GUID's 16 bytes; saving it makes later calls return the
                // same bytes until RemoveDeviceKey deletes the file.
                key = Guid.NewGuid().ToByteArray();
                DataSaver.Save(key, KeyPath);
            }

            return key;
        }

        public static void RemoveDeviceKey()
        {
            DataSaver.Remove(KeyPath);
        }
    }
}
