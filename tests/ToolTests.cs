// The test tools' and services' jobs that need no server: the FSM test scene, the stats store, the platform detector,
// and the load-test tools' token files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using org.ElvoMex.Core;
using org.ElvoMex.ToolsWebGL;
using SolreTec.RocketGame.Test;
using SolreTec.RocketGame.Test.TestFsm;
using SolreTec.RocketGame.Test.TestFsmPlayer;
using SolreTec.RocketGame.Test.TestRealPlayers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test builds a scene with SceneLoader.Create and SceneLoader.Activate, drives it through
    /// the engine loop, then checks the result. The FSM test polls the current state name and
    /// checks the order of state changes. The stats test saves to one store instance, quits, and
    /// reads back from a new instance. Other tests check the platform event and the parsing of
    /// token text and device JSON files.
    /// </summary>
    public class ToolTests : SceneTest
    {
        [Fact]
        public void FsmTestChangesStatesInTurn()
        {
            SceneLoader.Create("TestFsm", typeof(TestFsmMain));
            SceneLoader.Activate();
            var seen = new List<string>();
            Run(() =>
            {
                var name = Settings.Fsm?.CurrentStateName;
                // A name is recorded only when it differs from the last one, so seen holds state
                // changes rather than frames; Count > 6 ends the run after seven changes.
                if (name != null && name != seen.LastOrDefault())
                {
                    seen.Add(name);
                }

                return seen.Count > 6;
            }, 30);
            var next = new Dictionary<string, string> { ["State1"] = "State2", ["State2"] = "State3", ["State3"] = "State1" };
            Assert.True(seen.Count > 6);
            // Pairing each entry with the next one, for example State1,State2,State3,State1, gives
            // three pairs, and each pair must follow the map; an unmapped name throws
            // KeyNotFoundException.
            Assert.All(seen.Zip(seen.Skip(1)), change => Assert.Equal(next[change.First], change.Second));
        }

        [Fact]
        public async Task IdbLoadsSavedStatsBack()
        {
            TestCfg.Settings = new TestSettings();
            TestCfg.PathResult = Path.Combine(Env.Root, "idb");
            var saved = new Dictionary<int, Dictionary<EPlayerStatsType, long>>
            {
                [1] = new() { [EPlayerStatsType.BetCountSuccess] = 3, [EPlayerStatsType.TakeWin] = 250 },
                [8] = new() { [EPlayerStatsType.Lose] = 1 }
            };
            SceneLoader.Create("Db", typeof(IDB.IDB));
            SceneLoader.Activate();
            IDB.IDB.Instance.Init();
            // WaitAsync throws TimeoutException after five seconds; the assertions require that
            // saving the same data again leaves the values as saved rather than summed.
            await IDB.IDB.Instance.SaveDevicePlayersStatsAsync("ab01", 42, saved).WaitAsync(TimeSpan.FromSeconds(5));
            _ = IDB.IDB.Instance.FlushAsync();
            await IDB.IDB.Instance.SaveDevicePlayersStatsAsync("ab01", 42, saved).WaitAsync(TimeSpan.FromSeconds(5));
            EngineLoop.Quit();

            // The loads below run against a freshly created instance after the quit.
            SceneLoader.Create("Db", typeof(IDB.IDB));
            SceneLoader.Activate();
            IDB.IDB.Instance.Init();
            var loaded = IDB.IDB.Instance.LoadDevicePlayersStats("ab01");
            Assert.Equal(saved[1], loaded[1]);
            Assert.Equal(saved[8], loaded[8]);
            // Player 2 was never saved, yet the result has an empty entry for it; unknown device
            // cd02 likewise gives an empty entry.
            Assert.Empty(loaded[2]);
            Assert.Empty(IDB.IDB.Instance.LoadDevicePlayersStats("cd02")[1]);
        }

        [Fact]
        public void WebPlatformServiceSetsIsMobile()
        {
            var changed = new List<bool>();
            // Binding before the scene exists lets the first change be caught; exactly one false
            // is expected.
            Settings.GlobalModel.EventManager.Bind<bool>("OnIsMobileChanged", changed.Add);
            SceneLoader.Create("Web", typeof(WebPlatformService));
            SceneLoader.Activate();
            EngineLoop.Step(0.05f);
            Assert.Equal(PlatformType.PC, WebPlatformService.Instance.CurrentPlatform);
            Assert.Equal(new[] { false }, changed);
            Assert.Equal(new Vector2Int(Screen.width, Screen.height), WebPlatformService.Instance.GetScreenSize());
            // For example, 1920x1080 gives 1.777..., computed in float.
            Assert.Equal((float)Screen.width / Screen.height, WebPlatformService.Instance.GetAspectRatio());
        }

        [Fact]
        public void TokenFilesAndDeviceJsonAreParsed()
        {
            TestCfg.Path = Path.Combine(Env.Root, "tokens");
            Directory.CreateDirectory(Path.Combine(TestCfg.Path, "devices"));
            // A line with an account prefix keeps that id; a bare token gets -1, and tokens stay
            // as text.
            File.WriteAllText(Path.Combine(TestCfg.Path, "tokens.txt"), "101:0a1b\nff00");
            File.WriteAllText(Path.Combine(TestCfg.Path, "devices", "a.json"),
                "{\n  \"account_id\": 7,\n  \"devices\": [\n    {\n      \"token\": \"AAEC\"\n    },\n    {\n      \"token\": \"/w==\"\n    }\n  ]\n}");
            // This file adds nothing to the expected results, since its devices list is empty.
            File.WriteAllText(Path.Combine(TestCfg.Path, "devices", "b.json"), "{\n  \"devices\": [ ],\n  \"token\": \"AAEC\"\n}");
            var main = SceneLoader.Create("TestServer", typeof(TestServerMain)).GetComponent<TestServerMain>();

            string Show(IEnumerable<TestDeviceInfo> infos) => string.Join(" ", infos.Select(i => $"{i.AccountId}:{i.Token}"));
            Assert.Equal("101:0a1b -1:ff00", Show(main.LoadTokens()));
            Assert.Equal("7:000102 7:ff", Show(TestServerMain.LoadAllManyTokens()));
            Assert.Equal("7:000102 7:ff", Show(TestBotMain.LoadAllManyTokens()));
            // Only one entry is expected here: the second device of a.json.
            Assert.Equal("7:ff", Show(main.LoadTokenFromJson()));
        }
    }
}
