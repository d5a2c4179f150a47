// Stands in for UnityEngine's static services: Time (advanced by EngineLoop), Debug (console), Application, Screen, Display,
// Cursor, PlayerPrefs (a file under Application.persistentDataPath) and JsonUtility (public fields, via System.Text.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;

        public static float time => (float)_time;

        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string absoluteURL => "";

        public static string dataPath => Path.Combine(Environment.CurrentDirectory, "Assets");

        public static string persistentDataPath => Path.Combine(Environment.CurrentDirectory, "PersistentData");
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080; Unity reports the real window size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    public class Display
    {
        public static Display[] displays = { new Display { active = true } };

        public bool active { get; private set; }

        public void Activate() => active = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class PlayerPrefs
    {
        private static readonly object Lock = new object();
        private static Dictionary<string, int> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, int> Values => _values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(line => line.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key)
        {
            lock (Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static int GetInt(string key)
        {
            lock (Lock)
            {
                return Values.GetValueOrDefault(key);
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (Lock)
            {
                // Writes the whole file on every call; Unity keeps changes in memory until Save or
                // quit.
                Values[key] = value;
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));
            }
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Public properties are read and written too, which Unity's JsonUtility skips.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
    }
}
