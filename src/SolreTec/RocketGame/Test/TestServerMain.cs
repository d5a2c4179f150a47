/*
 * Runs a load test that loads device credentials, creates one simulated device client at a time
 * and keeps a live report of their combined statistics. StartThis loads settings, creates a
 * numbered result folder, initialises IDB and seeds the stat dictionaries with every enum value.
 * It then reads accounts and tokens from tokens.txt and the devices folder, and cuts that list
 * down with SkipDevices and MaxDevices. The constructor registers the periodic callbacks.
 * ConnectNextDevice grows _devices from DevicesLoaded, while the other loops and the per-frame
 * update call into every device in _devices. UpdateStats resets and recomputes the shared
 * counters, then renders two text reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.Protobuf;
using IDB;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Tools;
using SolreTec.RocketGame.Test.Db;
using SolreTec.RocketGame.Test.TestFsmPlayer;
using ZalmeNo.Internal.Proto.Common;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;

namespace SolreTec.RocketGame.Test
{
    public class TestServerMain : MonoBehaviourTool
    {
        /// <summary>
        /// Filled once in StartThis; the position of an entry in this list is the index that
        /// ConnectNextDevice passes to that device's Init.
        /// </summary>
        public List<TestDeviceInfo> DevicesLoaded;
        [SerializeField] private TMP_Text _data;
        [SerializeField] private TMP_Text _addData;
        
        /// <summary>
        /// Grows by one entry per ConnectNextDevice call, so its order matches DevicesLoaded; every
        /// loop below walks whatever has been created so far.
        /// </summary>
        private List<TestServerDevice> _devices = new();
        /// <summary>
        /// Next entry of DevicesLoaded to turn into a device; it also serves as that device's
        /// index.
        /// </summary>
        private int _connectedIndex = 0;
        /// <summary>
        /// The counters from here down, except _loadedDevices, are zeroed and recomputed on each
        /// CalculateGlobalStats pass; _loadedDevices is set once in StartThis.
        /// </summary>
        private int _enabledDevices = 0;
        private int _loadedDevices = 0;
        private int _connectedDevices = 0;
        private int _disconnectedDevices = 0;
        private int _connectionProblemDevices = 0;
        private int _playersCount = 0;
        private int _duplicateDevices = 0;
        private int _notRegisterDevices = 0;

        /// <summary>
        /// Summed over all players on each report pass; the three Retry types are skipped in the
        /// sum and stay zero here, because they are reported as maxima instead.
        /// </summary>
        private readonly Dictionary<TestFsmPlayer.EPlayerStatsType, long> _totalStats = new Dictionary<TestFsmPlayer.EPlayerStatsType, long>();
        /// <summary>
        /// Player count per FSM state, refreshed only while PlayerAdditionalStats is on.
        /// </summary>
        private readonly Dictionary<TestFsmPlayer.EPlayerState, int> _totalPlayerState = new Dictionary<TestFsmPlayer.EPlayerState, int>();
        /// <summary>
        /// Cached list of all stat types, so the per-player loop need not call Enum.GetValues each
        /// time.
        /// </summary>
        private List<TestFsmPlayer.EPlayerStatsType> _keys = new();

        /// <summary>
        /// Before StartThis has run, _loadedDevices is 0, so ConnectNextDevice returns at once and
        /// no device is created.
        /// </summary>
        public TestServerMain()
        {
            AddStart(StartThis);
            AddDestroy(DestroyThis);
            AddLoop(UpdateStats, 0.1f, 1f, "");
            AddLoop(ConnectNextDevice, 0.03f, 1f);
            AddLoop(TryInitDevices, 1f, -1);
            AddLoop(SaveStatsDevices, 5f, 1f);
            
            AddUpdate(UpdateDevices);
            AddLoop(UpdateStateDevices, 1f, -1);
        }

        /// <summary>
        /// Calls TryInit on every created device on each pass, including devices added since the
        /// previous pass.
        /// </summary>
        private void TryInitDevices()
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                _devices[i].TryInit();
            }
        }

        /// <summary>
        /// When SavePlayersToDb is off, no device is asked to save.
        /// </summary>
        private void SaveStatsDevices()
        {
            if (!TestCfg.Settings.SavePlayersToDb)
            {
                return;
            }

            for (int i = 0; i < _devices.Count; i++)
            {
                _devices[i].SaveStats();
            }
        }

        private void UpdateStateDevices()
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                _devices[i].UpdateState();
            }
        }
        
        /// <summary>
        /// Runs every frame and hands each device the frame's deltaTime.
        /// </summary>
        private void UpdateDevices()
        {
            for (int i = 0; i < _devices.Count; i++)
            {
                _devices[i].UpdateThis(Time.deltaTime);
            }
        }

        /// <summary>
        /// Settings must load first, because InitResultFolder uses TestCfg.Path and the Skip/Take
        /// below use TestCfg.Settings.
        /// </summary>
        private void StartThis()
        {
            Debug.Log("Starting...");
            TestCfg.LoadSettings();
            InitResultFolder();
            IDB.IDB.Instance.Init();
            // Adding every enum value up front lets the indexers in CalculateGlobalStats and
            // AddResultReport find each key; running this twice would throw on duplicate Add.
            foreach (TestFsmPlayer.EPlayerStatsType type in Enum.GetValues(typeof(TestFsmPlayer.EPlayerStatsType)))
            {
                _totalStats.Add(type, 0);
                _keys.Add(type);
            }
            foreach (TestFsmPlayer.EPlayerState type in Enum.GetValues(typeof(TestFsmPlayer.EPlayerState)))
            {
                _totalPlayerState.Add(type, 0);
            }
            
            DevicesLoaded = new();
            // Entries from tokens.txt come first, then those from the devices folder.
            DevicesLoaded.AddRange(LoadTokens());
            DevicesLoaded.AddRange(LoadAllManyTokens());
            // Skip is applied before Take: with 100 entries, SkipDevices 10 and MaxDevices 50,
            // entries 10 through 59 remain. A skip of 100 or more leaves the list empty.
            DevicesLoaded = DevicesLoaded.Skip(TestCfg.Settings.SkipDevices).Take(TestCfg.Settings.MaxDevices).ToList();

            _loadedDevices = DevicesLoaded.Count;
            Debug.Log("START SUCCESS");
        }

        /// <summary>
        /// Each call creates at most one device. Once _connectedIndex reaches _loadedDevices, every
        /// later call does nothing.
        /// </summary>
        private void ConnectNextDevice()
        {
            if (_connectedIndex >= _loadedDevices)
            {
                return;
            }

            TestDeviceInfo info = DevicesLoaded[_connectedIndex];
            // The stored token string is turned into bytes by KeyGenUtils.StringToByteArray and
            // wrapped in a ByteString for the device.
            ByteString token = ByteString.CopyFrom(KeyGenUtils.StringToByteArray(info.Token));
            
            TestServerDevice device = new TestServerDevice();
            // The device is added to the list before Init, so stats and the other loops see it
            // from this point on.
            _devices.Add(device);
            device.Init(token, _connectedIndex, info.AccountId);
            _connectedIndex++;
        }

        /// <summary>
        /// Run counter kept in PlayerPrefs. The first run gets 1; a stored 4 becomes 5, giving the
        /// folder result/test_5 under TestCfg.Path.
        /// </summary>
        private void InitResultFolder()
        {
            int cntTest = 1;

            if (PlayerPrefs.HasKey("TestEnableCount"))
            {
                cntTest = PlayerPrefs.GetInt("TestEnableCount") + 1;
            }
            
            PlayerPrefs.SetInt("TestEnableCount", cntTest);

            TestCfg.PathResult = System.IO.Path.Combine(TestCfg.Path, "result", $"test_{cntTest}");
            
            if (!Directory.Exists(TestCfg.PathResult))
            {
                Directory.CreateDirectory(TestCfg.PathResult);
            }
            
            // FileLogger is initialised with a one-second TimeSpan after the result folder exists.
            FileLogger.Init(TimeSpan.FromSeconds(1));
        }
        
        /// <summary>
        /// Reads tokens.txt line by line; a missing file yields an empty list. A line such as
        /// "42:abcd" becomes account 42 with token "abcd", and int.Parse throws if the part before
        /// the colon is not a number.
        /// </summary>
        public List<TestDeviceInfo> LoadTokens()
        {
            string pathToTokens = System.IO.Path.Combine(TestCfg.Path, "tokens.txt");

            List<TestDeviceInfo> tokens = new List<TestDeviceInfo>();
            
            if (File.Exists(pathToTokens))
            {
                string[] lines = File.ReadAllLines(pathToTokens);

                foreach (string line in lines)
                {
                    string[] split = line.Split(":");

                    // Any other shape keeps the whole line as the token with AccountId -1. For
                    // example, "a:b:c" splits into three parts, and a blank line gives one empty
                    // part, so it becomes an entry with an empty token.
                    if (split.Length == 2)
                    {
                        tokens.Add(new TestDeviceInfo()
                        {
                            AccountId = int.Parse(split[0]), Token = split[1]
                        });
                    }
                    else
                    {
                        tokens.Add(new TestDeviceInfo()
                        {
                            AccountId = -1, Token = line
                        });
                    }
                }
            }

            return tokens;
        }

        public List<TestDeviceInfo> LoadTokenFromJson()
        {
            string pathToDevicesFolder = System.IO.Path.Combine(TestCfg.Path, "devices");
            
            List<TestDeviceInfo> tokens = new ();
            if (!Directory.Exists(pathToDevicesFolder))
            {
                return tokens;
            }
            string[] pathDevices = Directory.GetFiles(pathToDevicesFolder, "*.json");

            foreach (string pathDevice in pathDevices)
            {
                int accountId = 0;
                string token = string.Empty;

                foreach (string line in File.ReadAllLines(pathDevice))
                {
                    string trimmed = line.Trim();

                    if (trimmed.StartsWith("\"account_id\""))
                    {
                        // ищем число после двоеточия
                        string[] split = trimmed.Split(':');
                        // Takes the text after the first colon and drops a trailing comma: a line
                        // such as "account_id": 42, yields " 42," and then 42. A value that fails
                        // to parse leaves the earlier accountId in place.
                        if (split.Length > 1 && int.TryParse(split[1].Trim().TrimEnd(','), out int idChecked))
                        {
                            accountId = idChecked;
                        }
                    }
                    else if (trimmed.StartsWith("\"token\""))
                    {
                        // ищем между кавычек после двоеточия
                        int start = trimmed.IndexOf('"', trimmed.IndexOf(':') + 1);
                        // The opening quote of the value is the first quote after the first colon,
                        // and the closing quote is the next one after it. The token is the text
                        // between them.
                        int end = trimmed.IndexOf('"', start + 1);
                        if (start >= 0 && end > start)
                        {
                            token = trimmed.Substring(start + 1, end - start - 1);
                        }
                    }
                }

                // A file counts only with a positive account id and a non-empty token; the token
                // is Base64-decoded, then converted with ToKeyString.
                if (accountId > 0 && !string.IsNullOrEmpty(token))
                {
                    tokens.Add(new TestDeviceInfo()
                    {
                        AccountId = accountId,
                        Token = ByteString.FromBase64(token).ToKeyString()
                    });
                }
            }
            
            return tokens;
        }

        /// <summary>
        /// Same line scan as LoadTokenFromJson, but it collects every token line in a file and
        /// yields one entry per token, all with the file's account id. For example, account 7 with
        /// three token lines gives three entries for account 7.
        /// </summary>
        public static List<TestDeviceInfo> LoadAllManyTokens()
        {
            string pathToDevicesFolder = System.IO.Path.Combine(TestCfg.Path, "devices");
            
            List<TestDeviceInfo> tokens = new ();
            if (!Directory.Exists(pathToDevicesFolder))
            {
                return tokens;
            }
            string[] pathDevices = Directory.GetFiles(pathToDevicesFolder, "*.json");

            foreach (string pathDevice in pathDevices)
            {
                int accountId = 0;
                List<string> finding = new ();

                foreach (string line in File.ReadAllLines(pathDevice))
                {
                    string trimmed = line.Trim();

                    // Only the first account_id that parses is used. After that, later account_id
                    // lines fall through to the token check and are ignored.
                    if (accountId == 0 && trimmed.StartsWith("\"account_id\""))
                    {
                        // ищем число после двоеточия
                        string[] split = trimmed.Split(':');
                        if (split.Length > 1 && int.TryParse(split[1].Trim().TrimEnd(','), out int idChecked))
                        {
                            accountId = idChecked;
                        }
                    }
                    else if (trimmed.StartsWith("\"token\""))
                    {
                        // ищем между кавычек после двоеточия
                        int start = trimmed.IndexOf('"', trimmed.IndexOf(':') + 1);
                        int end = trimmed.IndexOf('"', start + 1);
                        if (start >= 0 && end > start)
                        {
                            finding.Add(trimmed.Substring(start + 1, end - start - 1));
                        }
                    }
                }

                foreach (string token in finding)
                {
                    // A file whose account id stays 0 or is negative contributes no entries,
                    // however many tokens it lists.
                    if (accountId > 0 && !string.IsNullOrEmpty(token))
                    {
                        tokens.Add(new TestDeviceInfo()
                        {
                            AccountId = accountId,
                            Token = ByteString.FromBase64(token).ToKeyString()
                        });
                    }
                }
            }
            
            return tokens;
        }
        
        /// <summary>
        /// CalculateGlobalStats must run first, because every report below reads the counters and
        /// totals it refreshes. builder receives uptime, settings and the per-type totals for
        /// _data. builderAdd receives retry maxima, device counts, player states and result
        /// percentages for _addData.
        /// </summary>
        private void UpdateStats()
        {
            StringBuilder builder = new StringBuilder();
            StringBuilder builderAdd = new StringBuilder();
            
            CalculateGlobalStats(builderAdd);
            AddMainInfoReport(builder, builderAdd);
            AddAllStatsReport(builder, builderAdd);
            if (TestCfg.Settings.PlayerAdditionalStats)
            {
                AddPlayerStateReport(builderAdd);
            }
            AddResultReport(builderAdd);
            string result = builder.ToString();
            string resultAdd = builderAdd.ToString();

            if (TestCfg.Settings.ConsoleDebug)
            {
                Debug.Log($"{result}\n{resultAdd}");
            }

            if (_data != null)
            {
                _data.text = result;
            }

            if (_addData != null)
            {
                _addData.text = resultAdd;
            }
        }
        
        /// <summary>
        /// Zeroes the totals, then walks every device and player. Each player's Stats dictionary is
        /// read by indexer for every type in _keys, so each must hold all of them.
        /// </summary>
        public void CalculateGlobalStats(StringBuilder add)
        {
            foreach (TestFsmPlayer.EPlayerStatsType stat in _keys)
            {
                _totalStats[stat] = 0;
            }
            // State counts are reset and counted only under the same flag that gates
            // AddPlayerStateReport.
            if (TestCfg.Settings.PlayerAdditionalStats)
            {
                foreach (TestFsmPlayer.EPlayerState type in Enum.GetValues(typeof(TestFsmPlayer.EPlayerState)))
                {
                    _totalPlayerState[type] = 0;
                }
            }
            
            _enabledDevices = 0;
            _connectedDevices = 0;
            _disconnectedDevices = 0;
            _connectionProblemDevices = 0;
            _playersCount = 0;
            _duplicateDevices = 0;
            _notRegisterDevices = 0;
            float t = Time.time;
            
            long retryMaxCancel = 0;
            long retryMaxPlaceBet = 0;
            long retryMaxTake = 0;

            foreach (TestServerDevice device in _devices)
            {
                if (device.Enabled)
                {
                    _enabledDevices++;
                }

                if (device.Client.Client.IsConnected())
                {
                    _connectedDevices++;
                }

                // Silence is measured from LastUpdateTime against Time.time. With t = 100 and a
                // last update at 95, the 5-second gap counts as a connection problem but not a
                // disconnect. Past 7 seconds, a device counts in both.
                if ((t - device.LastUpdateTime) > 2f)
                {
                    _connectionProblemDevices++;
                }

                if ((t - device.LastUpdateTime) > 7f)
                {
                    _disconnectedDevices++;
                }

                if (device.IsDuplicate)
                {
                    _duplicateDevices++;
                }
                
                if (device.IsNotRegister)
                {
                    _notRegisterDevices++;
                }
                
                foreach (TestServerPlayer player in device.Players)
                {
                    _playersCount++;

                    if (TestCfg.Settings.PlayerAdditionalStats)
                    {
                        _totalPlayerState[player.Data.State]++;
                    }
                    
                    // Retry types take the maximum across all players rather than a sum; for
                    // example, players with RetryTake 3 and 5 report 5. Every other type is added
                    // into _totalStats.
                    foreach (TestFsmPlayer.EPlayerStatsType stat in _keys)
                    {
                        switch (stat)
                        {
                            case TestFsmPlayer.EPlayerStatsType.RetryCancel:
                                retryMaxCancel = Math.Max(retryMaxCancel, player.Data.Statistic.Stats[stat]);
                                break;
                            case TestFsmPlayer.EPlayerStatsType.RetryPlaceBet:
                                retryMaxPlaceBet = Math.Max(retryMaxPlaceBet, player.Data.Statistic.Stats[stat]);
                                break;
                            case TestFsmPlayer.EPlayerStatsType.RetryTake:
                                retryMaxTake = Math.Max(retryMaxTake, player.Data.Statistic.Stats[stat]);
                                break;
                            default:
                                _totalStats[stat] += player.Data.Statistic.Stats[stat];
                                break;
                        }

                    }
                }
            }
            
            add.AppendLine($"Retry Max Take: {retryMaxTake}");
            add.AppendLine($"Retry Max Place Bet: {retryMaxPlaceBet}");
            add.AppendLine($"Retry Max Cancel: {retryMaxCancel}");
        }
        
        public void AddMainInfoReport(StringBuilder sb, StringBuilder sbAdd)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(Time.time);
            // Hours are printed as a whole number followed by mm:ss, so 3725 seconds shows as
            // 01:02:05, and 100 hours or more prints three digits.
            sb.Append("Uptime: ").AppendFormat("{0:00}:{1:mm\\:ss}", (int)timeSpan.TotalHours, timeSpan).AppendLine();
            sb.Append("Settings: ").AppendLine(TestCfg.Settings.ToString()).AppendLine();
            
            sbAdd.AppendLine($"DEVICES Inited: {_enabledDevices:N0}/{_loadedDevices:N0}");
            sbAdd.Append("Connected: ").AppendFormat("{0:N0}", _connectedDevices).AppendLine();
            sbAdd.Append("Connection Problems: ").AppendFormat("{0:N0}", _connectionProblemDevices).AppendLine();
            sbAdd.Append("Disconnected: ").AppendFormat("{0:N0}", _disconnectedDevices).AppendLine();
            sbAdd.Append("Duplicate connection: ").AppendFormat("{0:N0}", _duplicateDevices).AppendLine();
            sbAdd.Append("Not Register: ").AppendFormat("{0:N0}", _notRegisterDevices).AppendLine();
            sbAdd.Append("Count Players: ").AppendFormat("{0:N0}", _playersCount).AppendLine();
            // These two lines show the largest value across devices; the Count check supplies 0
            // when there are none, since Max on an empty sequence throws.
            sbAdd.Append("ClientRequestCollection pending: ").AppendFormat("{0:N0}", _devices.Count > 0 ? _devices.Max(d => d.Client.Client.ClientRequestCollectionPending) : 0).AppendLine();
            sbAdd.Append("RequestsQueueCount: ").AppendFormat("{0:N0}", _devices.Count > 0 ? _devices.Max(d => d.Client.Client.RequestsQueueCount) : 0).AppendLine();
            sbAdd.AppendLine();
        }

        public void AddPlayerStateReport(StringBuilder sb)
        {
            sb.AppendLine();
            foreach (KeyValuePair<TestFsmPlayer.EPlayerState, int> stat in _totalPlayerState)
            {
                sb.AppendLine($"{stat.Key}: {stat.Value:N0}");
            }
        }
        
        /// <summary>
        /// Writes one line per summed stat type. Error types are tagged red, timeouts yellow and
        /// BetLucky green with rich-text tags, and coloured values skip the N0 thousands
        /// formatting.
        /// </summary>
        public void AddAllStatsReport(StringBuilder sb, StringBuilder add)
        {
            foreach (KeyValuePair<TestFsmPlayer.EPlayerStatsType, long> stat in _totalStats)
            {
                string color = null;
                switch (stat.Key)
                {
                    case TestFsmPlayer.EPlayerStatsType.BetWrongBetState:
                    case TestFsmPlayer.EPlayerStatsType.BetMoreOne:
                    case TestFsmPlayer.EPlayerStatsType.CancelBetWrongBetState:
                    case TestFsmPlayer.EPlayerStatsType.TakeWrongBetState:
                    case TestFsmPlayer.EPlayerStatsType.TakeUnknownError:
                    case TestFsmPlayer.EPlayerStatsType.CancelBetUnknownError:
                    case TestFsmPlayer.EPlayerStatsType.BetUnknownError:
                    case TestFsmPlayer.EPlayerStatsType.BetResponseNull:
                        color = "red";
                        break;
                    case TestFsmPlayer.EPlayerStatsType.BetTimeout:
                    case TestFsmPlayer.EPlayerStatsType.TakeTimeout:
                    case TestFsmPlayer.EPlayerStatsType.CancelBetTimeout:
                        color = "yellow";
                        break;
                    case TestFsmPlayer.EPlayerStatsType.BetSum:
                    case TestFsmPlayer.EPlayerStatsType.CancelBetCountTry:
                    case TestFsmPlayer.EPlayerStatsType.TakeCountTry:
                    case TestFsmPlayer.EPlayerStatsType.JackpotEvent:
                        // A blank line before these types splits the list into groups. It is
                        // written before the retry check, and none of these types is a retry type.
                        sb.AppendLine();
                        break;
                    case TestFsmPlayer.EPlayerStatsType.BetLucky:
                        color = "green";
                        break;
                }
                // Retry totals are always zero here and are reported as maxima in the additional
                // text instead.
                if (stat.Key is TestFsmPlayer.EPlayerStatsType.RetryCancel or TestFsmPlayer.EPlayerStatsType.RetryPlaceBet or TestFsmPlayer.EPlayerStatsType.RetryTake)
                {
                    continue;
                }
                
                if (!string.IsNullOrEmpty(color))
                {
                    sb.AppendLine($"<color={color}>{stat.Key}</color>: {stat.Value}");
                }
                else
                {
                    sb.AppendLine($"{stat.Key}: {stat.Value:N0}");
                }
            }
        }

        /// <summary>
        /// Derives the percentages from the totals, and any zero denominator gives 0. With 200
        /// bets, 20 cancels and 144 takes, the output is Bet Cancel 10.00% and Bet Take 144/180 =
        /// 80.00%.
        /// </summary>
        public void AddResultReport(StringBuilder sb)
        {
            long countBet = _totalStats[TestFsmPlayer.EPlayerStatsType.BetCountSuccess];
            long countTake = _totalStats[TestFsmPlayer.EPlayerStatsType.TakeCountSuccess];
            long sumPlaceBet = _totalStats[TestFsmPlayer.EPlayerStatsType.BetSum];
            long sumWinTake = _totalStats[TestFsmPlayer.EPlayerStatsType.TakeWin];
            long cntCancel = _totalStats[TestFsmPlayer.EPlayerStatsType.CancelBetCountSuccess];
            long sumJackpotEvent = _totalStats[TestFsmPlayer.EPlayerStatsType.JackpotEventSum];
            long sumGlobalJackpotEvent = _totalStats[TestFsmPlayer.EPlayerStatsType.GlobalJackpotEventSum];
            long cntBetLucky = _totalStats[TestFsmPlayer.EPlayerStatsType.BetLucky];
            
            double percentCancelBet = countBet > 0 ? (double)cntCancel / countBet * 100 : 0;
            // Cancelled bets can never be taken, so the take rate is measured against bets minus
            // cancels.
            double percentSuccessBetTakes = countBet - cntCancel > 0 ? (double)countTake / (countBet - cntCancel) * 100 : 0;
            double percentRtp = sumPlaceBet > 0 ? (double)sumWinTake / sumPlaceBet * 100 : 0;

            // RTP with JP adds jackpot and global jackpot payouts to the wins. A BetSum of 10000
            // and TakeWin of 9500 give 95.00%; adding 300 of jackpots gives 98.00%.
            long sumWinWithJp = sumWinTake + sumJackpotEvent + sumGlobalJackpotEvent;
            double percentRtpWithJp = sumPlaceBet > 0 ? (double)sumWinWithJp / sumPlaceBet * 100 : 0;
            
            double percentLuckyBet = countBet > 0 ? (double)cntBetLucky / countBet * 100 : 0;
            
            sb.Append("Bet Lucky: ").AppendFormat("{0:F2}%", percentLuckyBet).AppendLine();
            sb.Append("Bet Take: ").AppendFormat("{0:F2}%", percentSuccessBetTakes).AppendLine();
            sb.Append("Bet Cancel: ").AppendFormat("{0:F2}%", percentCancelBet).AppendLine();
            sb.Append("BET RTP: ").AppendFormat("{0:F2}%", percentRtp).AppendLine();
            sb.Append("RTP with JP: ").AppendFormat("{0:F2}%", percentRtpWithJp).AppendLine();
        }
        
        /// <summary>
        /// On destroy, the inner client of each created device is disposed.
        /// </summary>
        private void DestroyThis()
        {
            foreach (TestServerDevice device in _devices)
            {
                device.Client.Client.Dispose();
            }
        }

        /// <summary>
        /// Writes the current TestCfg settings out through TestCfg.SaveSettings.
        /// </summary>
        private void CreateSettingFile()
        {
            TestCfg.SaveSettings();
        }
    }
}
