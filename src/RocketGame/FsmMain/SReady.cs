/*
 * Ready state between rounds. On entry it resets the path and the fake bot lists, marks the device
 * as ready and available, and refreshes bet info from the server. When local bots are enabled, it
 * gradually adds fake bots with bets taken from the bet list. CheckBots reschedules itself on a
 * path that advances only while this state is current, so bots stop arriving once the machine
 * leaves. A server switch to Play or Lose moves the machine to Play, which consumes the bots
 * collected here.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;
using Log = org.ElvoMex.Core.Log;

namespace RocketGame.FsmMain
{
    public class SReady : ARocketGameBaseState
    {
        private CPath _path;
        private FakeLocalBotsSettings _fakeLocalBotsSettings = new();
        private Queue<RocketBetInfo> _fakeBotsQueue;
        public override string StateName => "Ready";

        public SReady(DynamicModel model) : base(model)
        {
            AddEnter(Enter);
            AddEnter(RefreshBetList);
            AddEnter(OnStateChanged);
            AddEnter(CheckBots);
            AddLoop(UpdatePath);
            Bind("OnStateChanged", OnStateChanged);
        }

        public void Enter()
        {
            _path = CPath.Create();
            _fakeLocalBotsSettings.CalcMax();
            Model.Set("ReadyState", true);
            Model.Set("DeviceAvailable", true);
            // BotsFakeLocal is rebuilt every round, so Play sees only bots that joined in this
            // round.
            BotsFakeLocal = new List<RocketBetInfo>();
            _fakeBotsQueue = new Queue<RocketBetInfo>();
            Model.EventManager.Invoke("UpdateRocketSkin");
            LogState("ready");
        }

        public void CheckBots()
        {
            if (!GlobalModel.GetBool("EnableLocalBot", false)) return;
            // Bots start joining only once CurrentTime is at least 2200 past StartTime; until then
            // the check retries every 0.5 seconds.
            if (State.CurrentTime - State.StartTime < 2200)
            {
                _path.Wait(0.5f).Action(CheckBots);
                return;
            }
            if (_fakeBotsQueue == null || _fakeBotsQueue.Count == 0)
            {
                List<RocketBetInfo> list = _fakeLocalBotsSettings.GetRandomRocketBetInfo().OrderBy(
                    _ => Random.value
                ).ToList();
                _fakeBotsQueue = new Queue<RocketBetInfo>(list);
            }
            // Adding stops when real plus fake bots exceed the settings maximum or the queue is
            // empty; returning here ends the chain for this round.
            if (Bots == null || Bots.Count + BotsFakeLocal.Count > _fakeLocalBotsSettings.Max || _fakeBotsQueue.Count == 0) return;
            var bets = Model.Get("BetArray", new[] { 100 });
            // Squaring a uniform value skews the pick toward low indices among the first five
            // bets. With 5 bets, a value of 0.5 gives floor(0.25 * 5) = 1, and only values above
            // about 0.894 reach index 4.
            int idx = Mathf.FloorToInt(Mathf.Pow(Random.value, 2f) * Mathf.Min(5, bets.Length));
            var bot = _fakeBotsQueue.Dequeue();
            bot.Bet = (ulong)bets[idx];
            bot.Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            BotsFakeLocal.Add(bot);
            Model.Refresh(nameof(BotsFakeLocal));
            // About 30 percent of the time the next bot joins at once, which produces bursts;
            // otherwise it waits 0.5 to 1.5 seconds.
            if (Random.Range(0, 100) < 30)
            {
                CheckBots();
            }
            else
            {
                _path.Wait(Random.Range(.5f, 1.5f)).Action(CheckBots);
            }
        }

        public void RefreshBetList()
        {
            Client
                .Request(new PPilotGameRequest { Info = new PPilotInfo() })
                .ObserveOnMainThread().Subscribe(res =>
                {
                    if (res.Pilot.Info != null) RocketUtils.ApplyInfo(Model, res.Pilot.Info);
                    else Log.Warn("Info is NULL");
                }, Log.Error);
        }

        private void UpdatePath()
        {
            if (Parent.CurrentStateName == StateName) _path?.DoUpdate(0.1f);
        }

        public void OnStateChanged()
        {
            switch (State.GameState)
            {
                case PEventGameState.Play:
                case PEventGameState.Lose:
                    Parent.Change("Play", byUser: false);
                    break;
            }
        }
    }
}
