/*
 * A simulated device for the test server: it owns a TestRocketGameClient and, once the server
 * accepts it, eight TestServerPlayer instances that share that client. TryInit sends a pilot Info
 * request after the client connects and sets the registration and duplicate flags from the reply.
 * Only a reply with a pilot state enables the device and creates the players. UpdateThis must run
 * each frame to pump the client and the players, while pushed events reach every player through
 * OnResponse. The players' statistics dictionaries are kept by reference in _playersStats, so
 * SaveStats writes their live counters.
 */
using SolreTec.RocketGame.Test.TestFsmPlayer;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using UniRx;
using UnityEngine;
using IDB;

namespace SolreTec.RocketGame.Test
{
    public class TestServerDevice
    {
        public List<TestServerPlayer> Players = new List<TestServerPlayer>();
        public bool Enabled { get; private set; }
        public TestRocketGameClient Client;
        private bool _isInitRequest;
        public bool IsNotRegister;
        public bool IsDuplicate;
        public float LastUpdateTime;
        /// <summary>
        /// Keyed by player index 1 to 8; each value is the same dictionary that player updates.
        /// </summary>
        private Dictionary<int, Dictionary<EPlayerStatsType, long>> _playersStats =
                new Dictionary<int, Dictionary<EPlayerStatsType, long>>();

        public void TryInit()
        {
            // _isInitRequest blocks a second request while one is pending, and Enabled stops any
            // further initialization after success.
            if (Client == null || _isInitRequest || Enabled)
                return;

            if (!Client.Client.IsConnected()) return;

            _isInitRequest = true;
            Client.Request(new PPilotGameRequest { Info = new PPilotInfo() }).Subscribe(res =>
            {
                LastUpdateTime = UnityEngine.Time.time;
                // Cleared on every reply and on error, so a rejected init is retried on the next
                // TryInit call.
                _isInitRequest = false;

                // A device section in the reply marks the account as not registered and leaves the
                // device disabled.
                if (res.Device != null)
                {
                    IsNotRegister = true;
                    return;
                }

                if (res.Connection != null && res.Connection.Result == PResult.DuplicateConnection)
                {
                    IsDuplicate = true;
                    return;
                }

                if (res.Pilot == null || res.Pilot.State == null)
                    return;

                IsDuplicate = false;
                IsNotRegister = false;
                Enabled = true;
                // Every player gets the same bet array from the server's pilot info.
                var bets = res.Pilot.Info.Bets.ToArray();
                for (int i = 1; i <= 8; i++)
                {
                    var player = new TestServerPlayer();
                    Players.Add(player);

                    player.Init(Client, i);
                    player.Data.Bets = bets;
                    _playersStats[i] = player.Data.Statistic.Stats;
                    // Each player is also published in the global model under the device token
                    // string plus Player and the index, so index 3 gets a key ending in Player3.
                    org.ElvoMex.Core.Settings.Model.Set($"{Client.TokenString}Player{i}", player);
                }
            }, (err) => { _isInitRequest = false; });
        }

        public void UpdateState()
        {
            if (Client == null || !Client.Client.IsConnected()) return;
            
            // Only refreshes LastUpdateTime; there is no error handler on this subscription.
            Client.Request(new PPilotGameRequest { Info = new PPilotInfo() }).Subscribe(res =>
            {
                LastUpdateTime = UnityEngine.Time.time;
            });
        }
        
        public void SaveStats() =>
            IDB.IDB.Instance.SaveDevicePlayersStatsAsync(
                Client.TokenString, Client.AccountId, _playersStats);
        

        private void ApplyLoadedStats(Dictionary<int, Dictionary<EPlayerStatsType, long>> map)
        {
            foreach (var player in Players)
            {
                var playerId = player.Data.PlayerIndex;
                // Players whose index is not in the map keep their stats, and loaded values
                // overwrite only matching stat keys.
                if (map.TryGetValue(playerId, out var playerStat))
                {
                    foreach (var stat in playerStat)
                        player.Data.Statistic.Stats[stat.Key] = stat.Value;
                }
            }
        }
        public void Init(ByteString token, int index, int accountId)
        {
            // OnReceiveCallback sends responses pushed by the client to OnResponse.
            Client = new TestRocketGameClient(token, accountId) { OnReceiveCallback = OnResponse };
        }

        public void OnResponse(PClientResponse res)
        {
            if (res.Event != null)
                EventHandle(res.Event);
        }

        public void EventHandle(PGameEvent gameEvent)
        {
            if (gameEvent == null) return;
            foreach (var player in Players)
            {
                player.EventHandle(gameEvent);
            }
        }

        public void UpdateThis(float time)
        {
            Client?.Update();
            for (int i = 0; i < Players.Count; i++)
            {
                Players[i].UpdateThis(time);
            }
        }
    }
}
