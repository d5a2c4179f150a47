/*
 * Base state for the main (round-level) state machine, plus a generator of fake bot bets.
 * `ARocketGameBaseState` keeps the shared `DynamicModel` passed to every main state and exposes
 * typed, string-keyed views of it: the server `PPilotState`, the bot lists and the request client
 * stored under "RocketGameClient". Values written through these setters are visible to every state
 * built on the same model. `FakeLocalBotsSettings` works on its own: `CalcMax` draws a bot count
 * weighted by the hour of day, and `GetRandomRocketBetInfo` builds a fresh list of bot entries.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;
using SolreTec.RocketGame.InternalRocket;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.FiniteStateMachine;
using RocketGame.UI.State;
using UnityEngine.Scripting;

namespace RocketGame.FsmMain
{
    /// <summary>
    /// Each main state gets the same model instance, so reads and writes here are shared across the
    /// whole state machine.
    /// </summary>
    public class ARocketGameBaseState : AMainState
    {
        DynamicModel _model;
        protected override DynamicModel Model => _model;

        public ARocketGameBaseState(DynamicModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Returns whatever is stored under "State"; `RocketGameMain` seeds it with an empty
        /// `PPilotState`, so it is non-null from the start of the game.
        /// </summary>
        protected PPilotState State => Model.Get<PPilotState>("State");

        public List<RocketBetInfo> BotsFakeLocal {
            get => Model.Get<List<RocketBetInfo>>("BotsFakeLocal");
            set => Model.Set("BotsFakeLocal", value);
        }

        public List<RocketBetInfo> Bots
        {
            get => Model.Get<List<RocketBetInfo>>("Bots");
            set => Model.Set("Bots", value);
        }

        /// <summary>
        /// Reads the client that `RocketGameMain.StartFsm` stores under "RocketGameClient"; it is
        /// only present after that call.
        /// </summary>
        protected IGameClientRequester<PPilotGameRequest> Client => Model.Get<IGameClientRequester<PPilotGameRequest>>("RocketGameClient");

        protected void LogState(string msg)
        {
            // Nothing is logged while no state is stored, so callers need not check for null
            // first.
            if (State == null) return;
            
            Log.Info($"[GAME STATE][status={State.GameState}][id={State.Id}][uniqId={State.UniqueId}][kf={State.Value}][msg={msg}]");
        }
    }
    
    
    /// <summary>
    /// Keeps its own list and cap and does not touch the model.
    /// </summary>
    public class FakeLocalBotsSettings
    {
        List<RocketBetInfo> _rocketBetInfos = new List<RocketBetInfo>();

        /// <summary>
        /// Stays 10 until `CalcMax` runs, and `CalcMax` never raises it above 10.
        /// </summary>
        public int Max => _max;

        int _max = 10;
        int[][] _rates =
        {
            new[]{350, 80, 120, 250, 754, 1481, 2600, 175, 24, 60, 112, 374,
                791, 1325, 1273, 2244, 1849, 1929, 2229, 2181, 1673, 2027, 2055, 2147, 3312},
            new[]{1273, 2244, 1849, 1929, 2229, 2181, 1673, 2027, 2055, 2147,
                1482, 1538, 1443, 1431, 1442, 942, 700, 357, 100, 90, 191, 470, 791, 1325, 123},
            new[]{1482, 1538, 1443, 1431, 1442, 942, 220, 175, 1001, 2001, 678,
                374, 791, 2325, 2573, 2244, 2949, 1929, 2229, 2181, 3173, 2027, 3155, 2147}
        };

        public List<RocketBetInfo> GetRandomRocketBetInfo()
        {
            // The set enforces distinct ids, so the loop runs until four different values in
            // 100..999 have been drawn (`Range` with ints excludes the upper bound).
            var deviceIds = new HashSet<ulong>();
            while (deviceIds.Count < 4)
            {
                deviceIds.Add((ulong)UnityEngine.Random.Range(100, 1000));
            }
            
            // Each call replaces the previous list rather than appending to it: 4 ids × 5 entries
            // gives exactly 20 entries.
            _rocketBetInfos = new List<RocketBetInfo>();
            foreach (var deviceId in deviceIds)
            {
                // Within one device id, j (1..5) is the only value that changes between the five
                // names.
                for (int j = 1; j <= 5; j++)
                {
                    _rocketBetInfos.Add(new RocketBetInfo()
                    {
                        IsPlayer = false,
                        IsMobile = false,
                        IsCurrentDevice = false,
                        Name = RocketUtils.CreateOtherPlayerName("", "", j, true, deviceId),
                        Place = 0,
                        DeviceId = deviceId
                    });
                }
            }
            
            return _rocketBetInfos;
        }

        public void CalcMax()
        {
            var count = 0;
            // Shifts the local hour back by three and wraps it into 0..23. For example, at 02:00
            // this gives (2+24-3)%24 = 23, and at 10:00 it gives 7.
            var hour = (DateTime.Now.Hour + 24 - 3) % 24;
            for (int i = 0; i < _rates.Length; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    // Each of the 3 rows makes 5 draws in 0..3999, and each draw counts with a
                    // chance of rate/4000. A rate of 2000 gives about even odds, so count ranges
                    // from 0 to 15.
                    if (UnityEngine.Random.Range(0, 4000) < _rates[i][hour])
                        count++;
                }
            }

            // Caps the result at 10. A count of 13 becomes 10, and a count of 4 stays 4.
            _max = Math.Min(10, count);
        }
    }
}
