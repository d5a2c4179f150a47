/*
 * Static configuration for the test-server tool. It holds the current TestSettings and the log
 * switches, and reads or writes the settings as JSON in settings.txt inside a TestServerData
 * folder beside the folder Application.dataPath points to.
 */
using ZalmeNo.Internal.Proto.Stellar;
using System.IO;
using UnityEngine;

namespace SolreTec.RocketGame.Test
{
    public class TestCfg
    {
        public static TestSettings Settings = new TestSettings();
        public static bool EnableInfoLogs = true;
        public static bool EnableErrorLogs = true;
        public static string Path = System.IO.Path.Combine(Application.dataPath, "..", "TestServerData");
        public static string PathResult;

        public static void LoadSettings()
        {
            // Replaces the whole Settings object; if the file is missing, File.ReadAllText throws.
            Settings = JsonUtility.FromJson<TestSettings>(File.ReadAllText(System.IO.Path.Combine(Path, "settings.txt")));
        }

        public static void SaveSettings()
        {
            File.WriteAllText(System.IO.Path.Combine(Application.dataPath, "..", "TestServerData", "settings.txt"), JsonUtility.ToJson(Settings));
        }
    }
}
