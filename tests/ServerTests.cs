// Jobs whose path is TCP, against the game server stand-in, in real time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using Google.Protobuf;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using RocketGame.Popup;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.Test;
using SolreTec.RocketGame.Test.TestFsmPlayer;
using SolreTec.RocketGame.Test.TestRealPlayers;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.Stellar;
using Program = Example.Program;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests share the
    /// GameServerProcess given to the constructor without overlapping.
    /// </summary>
    [Collection("server")]
    public class ServerTests : SceneTest
    {
        /// <summary>
        /// The two tokens are written as "index:token" lines for the load test, and the first one
        /// is also turned into bytes for a test client.
        /// </summary>
        private const string Token1 = "00112233445566778899aabbccddeeff";
        private const string Token2 = "ffeeddccbbaa99887766554433221100";
        private readonly GameServerProcess _server;

        public ServerTests(GameServerProcess server)
        {
            _server = server;
        }

        /// <summary>
        /// Finds the first text with this name under the first object with the root's name,
        /// including inactive ones.
        /// </summary>
        private static string Text(string root, string name) => EngineLoop.GameObjects.First(go => go.name == root)
            .GetComponentsInChildren<TMP_Text>(true).First(t => t.name == name).text;

        /// <summary>
        /// Reads a "Key: value" line from a report. Multiline lets ^ match at the start of each
        /// line. A null report counts as empty, and a missing key gives 0.
        /// </summary>
        private static long Stat(string report, string key)
        {
            var match = Regex.Match(report ?? "", $@"^{key}: (\S+)", RegexOptions.Multiline);
            // Drops every non-digit before parsing, so "1,234" reads as 1234.
            return match.Success ? long.Parse(Regex.Replace(match.Groups[1].Value, @"\D", "")) : 0;
        }

        // A copy of TestServerData that points at the server and plays fast.
        private static void TestData(string tokens = null, string devices = null)
        {
            // TestCfg.Path is pointed at this folder, which the files below fill.
            TestCfg.Path = Path.Combine(Env.Root, "TestServerData");
            Directory.CreateDirectory(Path.Combine(TestCfg.Path, "devices"));
            // Short waits and high rates make the load-test players act quickly. MaxDevices of 2
            // is checked again after saving.
            File.WriteAllText(Path.Combine(TestCfg.Path, "settings.txt"), JsonUtility.ToJson(new TestSettings
            {
                Host = "127.0.0.1", Port = Env.Port, MaxDevices = 2, BetRate = 100, CancelRate = 40, MaxWaitBet = 1, MaxWaitCancelBet = 1, MaxWaitTake = 2
            }));
            // With no tokens given, the file is written empty rather than left over from a
            // previous test.
            File.WriteAllText(Path.Combine(TestCfg.Path, "tokens.txt"), tokens ?? "");
            File.WriteAllText(Path.Combine(TestCfg.Path, "devices", "device.json"), devices ?? "{}");
        }

        [Fact]
        public void GameEventsReachBalancePopupUfoAndRestart()
        {
            Program.Rocket(false);
            SceneLoader.Activate();
            Assert.True(Run(() => GameClient.Instance.Connected && Model.GetLong("P1Balance") > 0, 20, true));
            var balance = Model.GetLong("P1Balance");
            // A console command to the server adds 5000 to place 1's balance.
            _server.Type("cashin 1 5000");
            Assert.True(Run(() => Model.GetLong("P1Balance") == balance + 5000, 5, true));

            // A jackpot of 700 for place 2 shows as "7.00" in that place's popup.
            _server.Type("jackpot 2 700");
            Assert.True(Run(() => Model.GetBool("P2JackpotShow"), 5, true));
            var popup = EngineLoop.GameObjects.First(go => go.name == "P2").GetComponentsInChildren<PlayerScriptableAnimPopup>(true).First();
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal("7.00", popup.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "_value").text);

            // The community jackpot of places 2 and 5: the UFO shows the total, then "+amount" over each place.
            var events = new List<string>();
            Model.EventManager.Bind<PGameEvent>("OnGameEvent", ev => events.Add(ev.ToString()));
            // The jackpot is 500 for place 2 and 300 for place 5, so the UFO shows "8.00", then
            // "+5.00" and "+3.00".
            _server.Type("ufo 2 500 5 300");
            // The texts appear at different times, so everything seen in every frame is collected
            // into one set.
            var drop = new HashSet<string>();
            Assert.True(Run(() =>
            {
                drop.UnionWith(EngineLoop.GameObjects.First(go => go.name == "UFODrop").GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
                return drop.IsSupersetOf(new[] { "8.00", "+5.00", "+3.00" });
            }, 15, true), $"UFO texts: {string.Join(" ", drop)}; OnGameEvent: {string.Join(" ", events)}; state: {Model.Get<PPilotState>("State")}");

            // After a restart the round ends (bets the load tests left open may keep it in Play up to its crash), then the main
            // FSM starts over from Init and applies the game info again.
            var infos = 0;
            Model.EventManager.Bind("OnInfoAppliedChanged", () => infos++);
            var states = new List<string>();
            // A state is added only when it differs from the last one, so the list holds each
            // change of the main FSM once.
            _server.Type("restart");
            Assert.True(Run(() =>
            {
                if (Settings.Fsm.CurrentStateName != states.LastOrDefault())
                {
                    states.Add(Settings.Fsm.CurrentStateName);
                }

                return states.Count >= 2 && states[^1] == "Init";
            }, 60, true), string.Join(" ", states));
            // The round passes through Lose just before Init.
            Assert.Equal("Lose", states[^2]);
            // The game info is applied exactly once after the restart.
            Assert.True(Run(() => Settings.Fsm.CurrentStateName == "Ready" && infos == 1, 10, true));
        }

        [Fact]
        public void PingStartSelectsTheRunningServerAndSavesIt()
        {
            // Deleting the file first means its existence afterwards proves that this run wrote
            // it.
            var saved = DataSaver.CombineEndPoint(Cfg.PathInfoFolder, "best_server.txt");
            if (File.Exists(saved))
            {
                File.Delete(saved);
            }

            Program.Ping(true);
            SceneLoader.Activate();
            Assert.True(Run(() => File.Exists(saved), 10, true));
            var server = DataSaver.Load<ServerAddressData>(saved);
            Assert.Equal(("127.0.0.1", Env.Port), (server.Ip, server.Port));
            // A measured ping above zero shows the server was actually pinged.
            Assert.True(server.Ping > 0);

            // A DNS server that never answers leaves a numeric address as it is.
            using var silentDns = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The DNS lookups go to a UDP socket that is bound but never answers.
            Environment.SetEnvironmentVariable("DNS_PORT", ((IPEndPoint)silentDns.Client.LocalEndPoint).Port.ToString());
            var selected = new List<ServerAddressData>();
            using var done = new ManualResetEventSlim();
            new IpResolveGetter().SelectIps(new List<ServerDataConnection> { new ServerDataConnection("127.0.0.1", tcpPort: Env.Port) },
                new List<ServerAddressData>()).Subscribe(list => { selected = list; done.Set(); });
            var answered = done.Wait(5000);
            // The port is restored before the assertions, so a failed check does not leave the
            // silent DNS in place.
            Environment.SetEnvironmentVariable("DNS_PORT", Env.DnsPort.ToString());
            Assert.True(answered);
            // The numeric address comes back as it was given.
            Assert.Equal("127.0.0.1", Assert.Single(selected).Ip);
        }

        [Fact]
        public void LoadTestReportsBetsAndTakesAndSavesRows()
        {
            // Two devices, each given as an "index:token" line.
            TestData($"1:{Token1}\n2:{Token2}");
            SceneLoader.Create("TestServer", typeof(TestServerMain), typeof(IDB.IDB));
            SceneLoader.Activate();
            // Both counters are read again from the report text on every poll.
            Assert.True(Run(() => Stat(Text("TestServer", "_data"), "BetCountSuccess") > 0 && Stat(Text("TestServer", "_data"), "TakeCountSuccess") > 0, 90, true));
            Assert.Contains("Count Players: 16", Text("TestServer", "_addData"));
            foreach (var token in new[] { Token1, Token2 })
            {
                // A player without the counter adds 0, so the sum is positive only when some
                // player tried a bet with this device.
                Assert.True(Run(() => IDB.IDB.Instance.LoadDevicePlayersStats(token).Values.Sum(p => p.GetValueOrDefault(EPlayerStatsType.BetCountTry)) > 0, 10, true));
            }

            // A save followed by a load keeps the port and the device count.
            TestCfg.SaveSettings();
            TestCfg.LoadSettings();
            Assert.Equal((Env.Port, 2), (TestCfg.Settings.Port, TestCfg.Settings.MaxDevices));
        }

        // A load-test player's states, driven by the game states the server pushes, with no answers delivered.
        [Fact]
        public void LoadTestPlayerTakesInALaterRoundAndCancelsOnlyWhenRolled()
        {
            // Loading the settings after writing them gives TestCfg.Settings the fast values.
            TestData();
            TestCfg.LoadSettings();
            // Connects as the first device with place index 1.
            var client = new TestRocketGameClient(ByteString.CopyFrom(KeyGenUtils.StringToByteArray(Token1)), 1);
            Assert.True(Run(() => client.Client.IsConnected(), 10, true));
            var data = new TestRocketPlayerCfg { Client = client, PlayerIndex = 1, PlayBet = new PPilotBet { Place = 1, Id = 1 } };
            var fsm = new FSM();
            fsm.Add(new SRocketTestBet(data));
            fsm.Add(new SRocketTestCancelBetAwait(data));
            fsm.Add(new SRocketTestPlay(data));
            fsm.Add(new SRocketTestTakeAwait(data));
            fsm.Add(new SRocketTestWaitNextRound(data));
            // The server bet is stored under the token-prefixed key, so the FSM sees an accepted
            // bet without any answer from the server.
            Model.Set($"{client.TokenString}ServerBet1", new PPilotBet { Status = PPilotBetStatus.Accept });

            // Each step publishes the round state under the token's key and then runs the given
            // number of 0.1 updates.
            void Step(PEventGameState state, int updates)
            {
                Model.Set(client.TokenString + "State", new PPilotState { GameState = state });
                for (var i = 0; i < updates; i++)
                {
                    fsm.DoUpdate(0.1f);
                }
            }

            // The round ends while a take is pending; the next round's take is sent.
            fsm.Start("Take");
            Step(PEventGameState.Play, 1);
            // The round ends while the take is still pending, so the player waits for the next
            // round.
            Step(PEventGameState.Win, 2);
            Assert.Equal("WaitNextRound", fsm.CurrentStateName);
            fsm.Change("Take");
            Step(PEventGameState.Play, 1);
            // One take was tried in the first round and one in the next, so the take count is 2.
            Assert.Equal(2, data.Statistic.Stats[EPlayerStatsType.TakeCountTry]);

            // A cancel rolled in a Bet state that the round left before it fired does not fire in a later Bet state.
            TestCfg.Settings.CancelRate = 100;
            // With CancelRate at 100 the cancel is rolled, but the round moves to Play before the
            // cancel fires.
            fsm.Change("Bet");
            Step(PEventGameState.Play, 1);
            // Now no new cancel can be rolled, so only the earlier roll could cancel in the later
            // Bet state.
            TestCfg.Settings.CancelRate = 0;
            fsm.Change("Bet");
            Step(PEventGameState.Bet, 20);
            // The player stays in Bet, so the earlier roll did not fire.
            Assert.Equal("Bet", fsm.CurrentStateName);
            // Disposing the client closes its connection before the next test.
            client.Client.Dispose();
        }

        [Fact]
        public void BotsPlaceCancelAndTakeBets()
        {
            // The devices file has an account id and two device tokens.
            TestData(devices: "{\n\"account_id\": 7,\n\"devices\": [\n{\n\"token\": \"ABEiM0RVZneImaq7zN3u/w==\"\n},\n{\n\"token\": \"/+7dzLuqmYh3ZlVEMyIRAA==\"\n}\n]\n}");
            SceneLoader.Create("TestBots", typeof(TestBotMain));
            SceneLoader.Activate();
            // Waits until the bots have placed, cancelled and taken at least one bet each.
            Assert.True(Run(() => new[] { "PlaceBetSuccess", "CancelBetSuccess", "TakeBetSuccess" }.All(k => Stat(Text("TestBots", "_playerStats"), k) > 0), 90, true));
            Assert.Contains("Players:16", Text("TestBots", "_mainData"));
        }
    }
}
