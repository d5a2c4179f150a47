/*
 * Static settings: version and mode flags, the game config, the persistent data folder, and a
 * server list for each UrlType read from environment variables once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolreTec;
using SolreTec.Common.Internal.Client;
using UnityEngine;

namespace org.ElvoMex.Core
{
    public static class Cfg
    {
        public static string Version => "1.0.0";
        public static bool TestMode => false;
        public static bool ForceDebugDisable { get; set; }
        public static GameConfig GameCfg { get; } = new GameConfig();
        public static string PathInfoFolder => Application.persistentDataPath;

        // Servers per UrlType: "host[:port],host[:port]" from SERVERS_<TYPE> or SERVERS.
        public static Dictionary<UrlType, List<ServerDataConnection>> AvailableConnections { get; } =
            Enum.GetValues<UrlType>().ToDictionary(t => t, t => ParseServers(
                Environment.GetEnvironmentVariable("SERVERS_" + t.ToString().ToUpperInvariant())
                ?? Environment.GetEnvironmentVariable("SERVERS") ?? "127.0.0.1:9002"));

        public static string GetCorrectVersion()
        {
            return Version;
        }

        /// <summary>
        /// "a:9000, b" gives host a with TCP port 9000 and host b built with only its host. Empty
        /// entries are skipped, anything after a second colon is ignored, and a port that isn't an
        /// integer makes int.Parse throw.
        /// </summary>
        private static List<ServerDataConnection> ParseServers(string servers)
        {
            return servers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => s.Split(':'))
                .Select(p => p.Length > 1 ? new ServerDataConnection(p[0], tcpPort: int.Parse(p[1])) : new ServerDataConnection(p[0]))
                .ToList();
        }
    }

    public class GameConfig
    {
        public EGameType GameType { get; set; } = EGameType.Rocket;
    }
}
