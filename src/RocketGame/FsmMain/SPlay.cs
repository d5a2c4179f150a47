/*
 * Play state of the rocket round. On entry it starts the sounds, shuffles the local fake bots
 * collected during Ready and schedules them to cash out one by one, and fetches a fresh bet list
 * from the server. A timed path, stepped by 0.1 on each loop tick while this state is current,
 * drives those cash-outs. The machine goes to Lose when the server state returns to Bet or Win,
 * and to PlayTurbo when a turbo flag is seen on entry or in a tick.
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
using Log = org.ElvoMex.Core.Log;
using Random = UnityEngine.Random;

namespace RocketGame.FsmMain
{
    public class SPlay : ARocketGameBaseState
    {
        private CPath _path;
        private Queue<RocketBetInfo> _fakeBots;
        public override string StateName => "Play";

        public SPlay(DynamicModel model) : base(model)
        {
            AddEnter(SendEvent);
            AddEnter(RefreshBet);
            AddOne(OnStateChanged, 0.1f);
            AddLoop(UpdatePath);
            Bind("OnStateChanged", OnStateChanged);
            Bind<PPilotState>("OnStateTick", OnStateTick);
        }

        public void SendEvent()
        {
            Model.EventManager.Invoke("OnSoundManagerLoop", "rocket_idle");
            Model.EventManager.Invoke("OnSoundManagerPlay", "start");
            StartTakeFakeBots();
            LogState("play");
        }
        private void StartTakeFakeBots()
        {
            List<RocketBetInfo> list = BotsFakeLocal.OrderBy(
                _ => Random.value
            ).ToList();
            _fakeBots = new Queue<RocketBetInfo>(list);
            // The first cash-out comes 2.5 to 4 seconds after entry; TakeBotBet then chains itself
            // onto the same path.
            _path = CPath.Create().Wait(Random.Range(2.5f, 4f)).Action(TakeBotBet);
        }
        public void RefreshBet()
        {
            if (State.IsTurbo)
            {
                Parent.Change("PlayTurbo", byUser: false);
                return;
            }
            if (State.GameState != PEventGameState.Play) return;
            Client
                .Request(new PPilotGameRequest { Info = new PPilotInfo() }).ObserveOnMainThread().Subscribe(res =>
                {
                    if (res.Pilot.Info != null) Model.Set("BetArray", res.Pilot.Info.Bets.Select(i => (int)i).ToArray());
                    InvokeAllPlayers("OnPlayerBetRefresh");
                });
        }
        public void UpdatePath()
        {
            // Stepping only while this state is current keeps pending cash-outs from firing after
            // the machine has left Play.
            if (Parent.CurrentStateName == StateName) _path?.DoUpdate(0.1f);
        }

        public void OnStateChanged()
        {
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                case PEventGameState.Win:
                    Parent.Change("Lose", byUser: false);
                    break;
            }
        }

        protected void TakeBotBet()
        {
            // Ends the chain once the queue is empty or the round has left Play, because no
            // further wait is scheduled.
            if (_fakeBots.Count == 0 || State.GameState != PEventGameState.Play) return;
            TakeBot(1);
            
            _path.Wait(Random.Range(.8f, 1.5f)).Action(TakeBotBet);
        }

        private void TakeBot(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (_fakeBots.Count == 0) return;
                var bot = _fakeBots.Dequeue();
                // The win is the bet scaled by the current value read as a percentage; for
                // example, a bet of 50 at value 230 gives 115.
                bot.Win = State.Value * bot.Bet / 100;
                bot.TimeWin = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Model.Refresh("BotsFakeLocal");
                Model.EventManager.Invoke("OnManDropEvent", bot.Win, "", bot.Name);
            }
        }
        protected virtual void OnStateTick(PPilotState state)
        {
            if (state.IsTurbo)
            {
                // On turbo, every remaining bot cashes out at once at the current value before the
                // switch.
                if (_fakeBots.Count > 0) TakeBot(_fakeBots.Count);
                Parent.Change("PlayTurbo", byUser: false);
            }
        }
    }
}
