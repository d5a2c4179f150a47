/*
 * Runs a load test of many bot devices and shows live results in TextMeshPro fields. StartThis
 * loads settings, picks a numbered result folder and reads account tokens from JSON files, keeping
 * a window of them in DevicesLoaded. The ConnectNextDevice loop then creates one TestBotDevice per
 * call into _devices. Every frame update ticks those devices, and DestroyThis disposes them. The
 * UpdateStats loop sums the players' stats across all devices into counters, rates, problem bets
 * and current-state timings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.Protobuf;
using Mono.Data.Sqlite;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools;
using SolreTec.RocketGame.Test.Db;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    public class TestBotMain : MonoBehaviourTool
    {
        [SerializeField]
        private TMP_Text _mainData;
        
        [SerializeField]
        private TMP_Text _playerStats;
        
        [SerializeField]
        private TMP_Text _playerStates;
        
        [SerializeField]
        private TMP_Text _gameResultStats;
        
        [SerializeField]
        private TMP_Text _problemBets;
        
        private List<TestBotDevice> _devices = new ();

        private Dictionary<string, StateStats> _allStates = new();
        
        private FastLogger _logger;

        private int _connectedIndex = 0;
        
        public List<TestDeviceInfo> DevicesLoaded;
        
        /// <summary>
        /// These keys are shown in red by TotalStatsToString, but keys containing ErrorBalance are
        /// checked first and win over this set.
        /// </summary>
        private readonly HashSet<string> _highlightKeysRed = new() {
            "PlaceBetErrorWrongBetState",
            "CancelBetErrorWrongBetState",
            "TakeBetErrorWrongBetState",
            "PlaceBetGameClientNotConnected",
            "CancelBetGameClientNotConnected",
            "TakeBetGameClientNotConnected"
        };

        public TestBotMain()
        {
            AddStart(StartThis);
            AddUpdate(UpdateThis);
            // ConnectNextDevice creates at most one device per call, so devices join one by one
            // instead of all at once.
            AddLoop(ConnectNextDevice, 0.1f, 1f, "");
            AddLoop(UpdateStats, 0.1f, 2f, "");
            AddDestroy(DestroyThis);
        }
		
        private void StartThis()
        {
            // The model and settings are set up before InitResultFolder and LoadAllManyTokens,
            // which read TestCfg.Path and TestCfg.Settings.
            Settings.Model = new SimpleModel();
            TestCfg.LoadSettings();
            InitResultFolder();
            _logger = new FastLogger(null);
            
            DevicesLoaded = new List<TestDeviceInfo>();
            DevicesLoaded.AddRange(LoadAllManyTokens());
            // Keeps a window of the loaded list. With 100 entries, SkipDevices 10 and MaxDevices
            // 20, it keeps entries 10 to 29, and if fewer remain after the skip it keeps just
            // those.
            DevicesLoaded = DevicesLoaded.Skip(TestCfg.Settings.SkipDevices).Take(TestCfg.Settings.MaxDevices).ToList();
            Debug.Log($"START SUCCESS");
        }

        private void DestroyThis()
        {
            foreach (var device in _devices)
            {
                device.Dispose();
            }
        }

        private void ConnectNextDevice()
        {
            if (_connectedIndex >= DevicesLoaded.Count)
                return;
            
            var deviceLoaded = DevicesLoaded[_connectedIndex];
            // LoadAllManyTokens stored the token in key-string form, and it is turned back into
            // bytes here; the list position becomes the device index.
            var testToken = ByteString.CopyFrom(KeyGenUtils.StringToByteArray(deviceLoaded.Token));
            var device = new TestBotDevice(testToken, _connectedIndex, deviceLoaded.AccountId, _logger);
            _devices.Add(device);
            ++_connectedIndex;
        }

        public static List<TestDeviceInfo> LoadAllManyTokens()
        {
            // Reads each file line by line instead of parsing JSON, so each key must sit on its
            // own line with its value. Once an account_id parses to a nonzero value, later
            // account_id lines are ignored. Every token line is collected, and all of a file's
            // tokens go to that one account. A missing devices folder returns an empty list.
            var testFolder = System.IO.Path.Combine(TestCfg.Path, "devices");
            List<TestDeviceInfo> deviceInfos = new();
            if (!Directory.Exists(testFolder))
                return deviceInfos;
            
            var jsonFiles = Directory.GetFiles(testFolder, "*.json");

            foreach (var file in jsonFiles)
            {
                var lines = File.ReadAllLines(file);

                var currentAccountId = 0;
                List<string> tokens = new();

                foreach (var raw in lines)
                {
                    var line = raw.Trim();
                    if (currentAccountId == 0 && line.StartsWith("\"account_id\""))
                    {
                        var parts = line.Split(':');
                        // For the line "account_id": 42, the part after the colon is " 42,", which
                        // trims to 42.
                        if (parts.Length > 1 && int.TryParse(parts[1].Trim().TrimEnd(','), out var acc))
                            currentAccountId = acc;
                    }
                    else if (line.StartsWith("\"token\""))
                    {
                        // Takes the text between the first two quotes after the colon, so "token":
                        // "abc", yields abc; a line without both quotes adds nothing.
                        var start = line.IndexOf('"', line.IndexOf(':') + 1);
                        var end = line.IndexOf('"', start + 1);
                        if (start >= 0 && end > start)
                            tokens.Add(line.Substring(start + 1, end - start - 1));
                    }
                }

                foreach (var t in tokens)
                {
                    // A positive account id is required, so a file with a zero or negative id adds
                    // nothing. Each non-empty token is decoded from Base64 and stored in
                    // key-string form.
                    if (currentAccountId > 0 && !string.IsNullOrEmpty(t))
                    {
                        deviceInfos.Add(new TestDeviceInfo()
                        {
                            AccountId = currentAccountId,
                            Token = ByteString.FromBase64(t).ToKeyString()
                        });
                    }
                }
            }
            return deviceInfos;
        }

        private void InitResultFolder()
        {
            // The PlayerPrefs counter grows by one each run, starting at 1. If it held 4, this run
            // writes to result/test_5 under TestCfg.Path, so earlier results are kept.
            var resultIndex = 1;
            if (PlayerPrefs.HasKey("TestEnableCount"))
            {
                resultIndex = PlayerPrefs.GetInt("TestEnableCount") + 1;
            }
            PlayerPrefs.SetInt("TestEnableCount", resultIndex);
            TestCfg.PathResult = System.IO.Path.Combine(TestCfg.Path, "result", $"test_{resultIndex}");
            if(!Directory.Exists(TestCfg.PathResult)) 
                Directory.CreateDirectory(TestCfg.PathResult);
            FileLogger.Init(TimeSpan.FromSeconds(1d));
        }

        private void UpdateThis()
        {
            var deltaTime = Time.deltaTime;
            foreach (var device in _devices)
            {
                device.UpdateThis(deltaTime);
            }
            UpdateMainInfo();
	    }
	    
	    private void UpdateMainInfo()
	    {
		    // Hours come from TotalHours, so they can go past 24; for Time.time 3725.5 the line
		    // reads 01:02:05.5000. The device count shows connected over loaded, and players are
		    // summed over all devices.
		    _mainData.text =
			    $"{(int)TimeSpan.FromSeconds(Time.time).TotalHours:00}:{TimeSpan.FromSeconds(Time.time):mm\\:ss\\.ffff}" +
			    $"\nDevices:{_devices.Count:N0}/{DevicesLoaded.Count:N0}" +
			    $"\nPlayers:{_devices.Sum(d => d.Players.Count):N0}";
	    }

        private void UpdateStats()
        {
            var stats = CalculateStats();

            _playerStats.text = TotalStatsToString(stats);
            _gameResultStats.text = GetResultReport(stats);
            _problemBets.text = BetsWithoutStateIdToString();
            UpdatePlayerStates();
        }

        private void UpdatePlayerStates()
        {
            _playerStates.text = CollectCurrentStateStats();
        }

        class StateStats
        {
            public int Count;
            public TimeSpan Max;
            public TimeSpan Total;
            /// <summary>
            /// Uses integer division of ticks, so three entries totalling 9 seconds give 3 seconds;
            /// zero entries give zero instead of dividing by zero.
            /// </summary>
            public TimeSpan Average => Count > 0 ? TimeSpan.FromTicks(Total.Ticks / Count) : TimeSpan.Zero;

            public void Reset()
            {
                Count = 0;
                Max = TimeSpan.Zero;
                Total = TimeSpan.Zero;
            }
        }
        
        public string BetsWithoutStateIdToString()
        {
	        StringBuilder sb = new StringBuilder();
	        foreach (var device in _devices)
	        {
		        // Each device with problem bets adds its own ProblemBets header, so the header can
		        // repeat.
		        if (device.BetsWithoutStateId != null && device.BetsWithoutStateId.Count > 0)
		        {
			        sb.AppendLine("ProblemBets:");
			        foreach (PPilotBet bet in device.BetsWithoutStateId)
			        {
				        sb.AppendLine(bet.ToString());
			        }
		        }
	        }

	        return sb.ToString();
        }

        private Dictionary<string, long> CalculateStats()
        {
            var result = new Dictionary<string, long>();
            foreach (var device in _devices)
            {
                foreach (var player in device.Players)
                {
                    if (player.Stats == null)
                    {
                        Debug.LogError("Stats is NULL");
                        continue;
                    }
                    foreach (var kvp in player.Stats.Stats)
                    {
                        // Sums each key over all players of all devices; a key that some players
                        // lack just totals what the others report.
                        if (result.ContainsKey(kvp.Key)) 
                            result[kvp.Key] += kvp.Value;
                        else 
                            result[kvp.Key] = kvp.Value;
                    }
                }
            }
            return result;
        }

        private string GetResultReport(Dictionary<string, long> stats)
        {
            // Missing keys count as 0, so the report works before any event has been counted, and
            // every rate falls back to 0 when its base is 0.
            long Get(string key) => stats.TryGetValue(key, out var v) ? v : 0L;
            
            var placeBetSuccess = Get("PlaceBetSuccess");
            var placeBetLucky = Get("PlaceBetLucky");
            var placeBetSum = Get("PlaceBetSum");
            
            var cancelBetSuccess = Get("CancelBetSuccess");
            
            var takeBetSuccess = Get("TakeBetSuccess");
            var takeBetWin = Get("TakeBetWin");
            
            var eventJackpotWin = Get("GameEventJackpotSum");
            var eventGlobalJackpotWin = Get("GameEventJackpotGlobalSum");

            // Проценты
            var cancelRate = placeBetSuccess > 0 ? (double)cancelBetSuccess / placeBetSuccess * 100.0 : 0.0;                 // отмена: успех / размещённые
            var takeRate = (placeBetSuccess - cancelBetSuccess) > 0 ? (double)takeBetSuccess / (placeBetSuccess - cancelBetSuccess) * 100.0 : 0.0; // принятие: успех / (размещённые - отменённые)
            var betRtp = placeBetSum > 0 ? (double)takeBetWin / placeBetSum * 100.0 : 0.0;                                     // RTP: успешные выигрыши / суммарные ставки
            // The take rate uses the bets left after cancelling as its base: 200 placed, 50
            // cancelled and 120 taken give 120 / 150 = 80.00%. With 10000 bet in total and 9000
            // won, BET RTP is 90.00%, and 500 of jackpot wins on top give 95.00% with JP.
            var winSumWithJp = takeBetWin + eventJackpotWin + eventGlobalJackpotWin;
            var rtpWithJp = placeBetSum > 0 ? (double)winSumWithJp / placeBetSum * 100.0 : 0.0;                               // RTP с джекпотом
            var luckyRate = placeBetSuccess > 0 ? (double)placeBetLucky / placeBetSuccess * 100.0 : 0.0;

            var sb = new StringBuilder();
            sb.Append("Bet Lucky: ").AppendFormat("{0:F2}%", luckyRate).AppendLine();
            sb.Append("Bet Take: ").AppendFormat("{0:F2}%", takeRate).AppendLine();
            sb.Append("Bet Cancel: ").AppendFormat("{0:F2}%", cancelRate).AppendLine();
            sb.Append("BET RTP: ").AppendFormat("{0:F2}%", betRtp).AppendLine();
            sb.Append("RTP with JP: ").AppendFormat("{0:F2}%", rtpWithJp).AppendLine();

            return sb.ToString();
        }

        private string TotalStatsToString(Dictionary<string, long> stats)
        {
            var sb = new StringBuilder();
            // Ordinal ordering keeps the lines in a fixed order between refreshes. Colours are
            // TextMeshPro rich-text tags checked in this order: a key containing ErrorBalance is
            // yellow, then the red set applies, then a key containing Lucky is green, so a key
            // matching several rules takes the first.
            foreach (var kvp in stats.OrderBy(k => k.Key, StringComparer.Ordinal))
            {
                if (kvp.Key.Contains("ErrorBalance"))
                    sb.AppendLine($"<color=yellow>{kvp.Key}: {kvp.Value:N0}</color>");
                else if(_highlightKeysRed.Contains(kvp.Key))
                    sb.AppendLine($"<color=red>{kvp.Key}: {kvp.Value:N0}</color>");
                else if(kvp.Key.Contains("Lucky"))
                    sb.AppendLine($"<color=green>{kvp.Key}: {kvp.Value:N0}</color>");
                else
                    sb.AppendLine($"{kvp.Key}: {kvp.Value:N0}");
            }
            return sb.ToString();
        }

        private string CollectCurrentStateStats()
        {
            // Takes a snapshot of the state each player is in now, read from the CurrentState
            // timed entry. NameAction is the state name, and the elapsed time runs from TimeStart
            // to now.
            var currentStates = new Dictionary<string, StateStats>();

            foreach (var device in _devices)
            {
                foreach (var player in device.Players)
                {
                    if (player.Stats != null && 
                        player.Stats.TimedStats.TryGetValue("CurrentState", out var timedAction))
                    {
                        var elapsed = DateTime.UtcNow - timedAction.TimeStart;
                        if (!currentStates.TryGetValue(timedAction.NameAction, out var bucket))
                        {
                            bucket = new StateStats();
                            currentStates[timedAction.NameAction] = bucket;
                        }
                        bucket.Count++;
        
                        // Аккумулируем
                        bucket.Total += elapsed;
                        if (elapsed > bucket.Max) bucket.Max = elapsed;
                    }
                }
            }
            
            foreach (var stateName in currentStates.Keys)
            {
                // _allStates only grows and only its keys are used, so a state seen once keeps a
                // line with a zero count after all players leave it.
                _allStates.TryAdd(stateName, new StateStats());
            }

            var sb = new StringBuilder();
            foreach (var stateStats in _allStates)
            {
                if (currentStates.TryGetValue(stateStats.Key, out var value))
                {
                    // Pads the name to 10 characters and the count to 4, left-aligned; the
                    // mm:ss.ff format shows no hours.
                    sb.AppendLine($"{stateStats.Key,-10} {value.Count,-4} max={value.Max:mm\\:ss\\.ff}, avg={value.Average:mm\\:ss\\.ff}");
                }
                else
                {
                    sb.AppendLine($"{stateStats.Key,-10} {0,-4} max={TimeSpan.Zero:mm\\:ss\\.ff}, avg={TimeSpan.Zero:mm\\:ss\\.ff}");
                }
            }

            return sb.ToString();
        }
    }
}
