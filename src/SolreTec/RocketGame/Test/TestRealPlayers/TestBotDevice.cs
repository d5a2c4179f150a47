/*
 * Runs one test client device: it builds a shared game model and joins a RocketGameClient and a
 * TestBotGameClient to each other through it. It starts a state machine at "Init" and creates
 * eight TestBotPlayer instances for places 1 to 8. The host calls UpdateThis each frame, which
 * ticks the state machine, the TCP client, a one-second balance poll and every player, in that
 * order. Each poll sends a ping and info request; balances from the reply go into per-place model
 * keys, and the ping round trip feeds a ten-sample moving average. Game state updates raised on
 * the model's event manager are passed to the state machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Collections;
using RocketGame.FsmMain;
using SolreTec.Common.GameComponents;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;          
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using SolreTec.RocketGame.Services;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    public class TestBotDevice
    {
        public List<PPilotBet> BetsWithoutStateId => _client.BetsWithoutStateId;

        public List<TestBotPlayer> Players;

        private FSM _fsm;
        private DynamicModel _model;
        private TestBotGameClient _client;
        private RocketGameClient   _rocketClient;
        private CPath _tryInit;
        private CPath _updateBalance;
        private int _ping = 0;
        private readonly List<double> _pingResponse = new List<double>();
        private PEventGameState   _lastGameStatus;
        private FastLogger _logger;
        
        public TestBotDevice(ByteString token, int index, int accountId, FastLogger logger)
        {
            _model = new GameModel(new Dictionary<string, object>()
            {
                {"State", new PPilotState()},
                {"MaxPlayerCount", 8},
            });
            _logger = logger;
            // The rocket client is built with a null client because TestBotGameClient needs it as
            // its handler; the slot is filled two lines later, once both objects exist.
            _rocketClient = new RocketGameClient(_model, null);
            _client = new TestBotGameClient(accountId, token, _rocketClient, _logger);
            _rocketClient.Client = _client;           
            _model.Set("RocketGameClient", _rocketClient);
            _model.Set("GameClient", _client);
            
            // Init Fsm
            _fsm = new FSM();
            _fsm.Add(new SInitRocket(_model));
            _fsm.Add(new SReady(_model));
            _fsm.Add(new SPlay(_model));
            _fsm.Add(new SPlayTurbo(_model));
            _fsm.Add(new SLose(_model));
            CommonUtils.AddServiceStates(_fsm);
            // All states are added before Start, so the "Init" state can be found when the machine
            // starts.
            _fsm.Start("Init");

            Players = new List<TestBotPlayer>();
            // Places run from 1 to 8 inclusive, which matches the "MaxPlayerCount" of 8 seeded
            // into the model.
            for (int i = 1; i < 9; i++)
            {
                Players.Add(new TestBotPlayer(i, _model, _client, _logger));
                
            }

            // The loop waits one second, then polls, and repeats; it only moves forward while
            // UpdateThis passes it frame time.
            _updateBalance = CPath.CreateLoop().Wait(1f).Action(UpdateBalance);
            
            _model.EventManager.Bind<RepeatedField<PBalance>>("OnUpdateBalance", OnUpdateBalance);


            _model.EventManager.Bind<PPilotState>("OnStateChanged", OnStateChanged);

        }

        public void UpdateThis(float time)
        {
            _fsm?.DoUpdate(time);
            _client?.UpdateThis();
            _updateBalance?.DoUpdate(time);
            foreach (var player in Players)
            {
                player.UpdateThis(time);
            }
        }
        
        public void UpdateBalance()
        {
            _rocketClient.Request(new PPilotGameRequest()
            {
                Ping = new PPilotPing() {Time =(ulong)DateTime.Now.ToFileTime()},
                Info = new PPilotInfo(),
            },new PClientRequest()
            {
                Module = PModule.PGamesPilot,
                PlayersCount = new PPlayersCount { PlayerCount = (uint)Players.Count},
            }).Subscribe(res =>
            {
                // Balances are applied only when the reply carries some and is not expired, but
                // the ping is handled in either case.
                if (res.Balances.Count > 0)
                {
                    if (!res.IsExpired)
                    {
                        OnUpdateBalance(res.Balances);
                    }
                }
                if (res.Pilot.Ping != null)
                    PingHandle((long)res.Pilot.Ping.Time);
                
            }, err =>
                {
                    Log.Error(err);
                });
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        protected virtual void OnUpdateBalance(RepeatedField<PBalance> balances)
        {
            OnUpdateBalance(balances.ToList());
        }

        protected virtual void OnUpdateBalance(List<PBalance> balances)
        {
            foreach (var balance in balances)
            {
                try
                {
                    // A pending clear flag resets the place's offset to 0 before the balance is
                    // computed, so after that update the shown balance equals the real one.
                    if (_model.GetBool($"P{balance.Place}NeedOffsetBalanceClearOnUpdate", false))
                    {
                        _model.Set($"P{balance.Place}NeedOffsetBalanceClearOnUpdate", false);
                        _model.Set($"P{balance.Place}BalanceOffset", 0);
                    }
                    
                    _model.Set($"P{balance.Place}Currency", balance.Currency);
                    _model.Set($"P{balance.Place}BalanceReal", (long)balance.Value);
                    // For example, a reported value of 5000 with an offset of -200 stores
                    // BalanceReal 5000 and Balance 4800.
                    _model.Set($"P{balance.Place}Balance", (long)balance.Value + _model.GetLong($"P{balance.Place}BalanceOffset", 0));
                }
                catch (Exception e)
                {
                    Log.Error($"Balance Update Error [{e}, {e.StackTrace}] for {balance}");
                    continue;
                }
                
            }
        }

        protected void PingHandle(long pingTime)
        {
            double ping = (DateTime.Now - DateTime.FromFileTime(pingTime)).TotalMilliseconds;
            _pingResponse.Add(ping);
            // Only the ten newest samples are kept, oldest first; samples of 40 and 60 ms give
            // _ping = 50.
            while (_pingResponse.Count > 10)
            {
                _pingResponse.RemoveAt(0);
            }

            _ping = (int) (_pingResponse.Sum(v => v) / _pingResponse.Count);
        }
        
        private void OnStateChanged(PPilotState state)
        {
            // OnStateTick fires for every state update, but OnStateChanged fires only when
            // GameState differs from the last one seen and is not Unspecified.
            _fsm.Invoke("OnStateTick", state);
            if (_lastGameStatus == state.GameState || state.GameState == PEventGameState.PePgsUnspecified)
                return;
            _lastGameStatus = state.GameState;
            _fsm.Invoke("OnStateChanged");
        }
    }
}
