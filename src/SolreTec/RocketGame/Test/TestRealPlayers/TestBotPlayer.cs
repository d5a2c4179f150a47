/*
 * Simulates one player on a bot device by driving the game's player state machine and pressing
 * buttons for it. The constructor wires a TestGameStats that logs every entry with account, token,
 * place, balance and current bet. It then builds the player's FSM into the shared DynamicModel
 * under keys made from the place. UpdateThis ticks a pending CPath and then the FSM, and on each
 * state change it replaces that path with a randomly delayed button press chosen by the state.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using RocketGame.FsmPlayer;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;
using FSM = org.ElvoMex.Core.FiniteStateMachine.FSM;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    public class TestBotPlayer
    {
        private FSM _fsm;
        
        private DynamicModel _model;

        private string _lastPlayerState;

        private CPath _path;

        /// <summary>
        /// Model keys are built from the place, so for place 2 this reads P2BalanceReal and the bet
        /// comes from P2PilotBet.
        /// </summary>
        public long BalanceReal => _model.GetLong($"P{_playerIndex}BalanceReal");
        
        public PPilotBet CurrentBet => _model.Get<PPilotBet>($"P{_playerIndex}PilotBet");
        
        public GameStats.GameStats Stats;

        private FastLogger _logger;
        private TestBotGameClient _gameClient;
        private int _playerIndex;
        
        public TestBotPlayer(int place, DynamicModel model, TestBotGameClient gameClient, FastLogger logger)
        {
            _model = model;
            _logger = logger;
            Stats = new TestGameStats(LogAction);
            _model.Set($"P{place}GameStats", Stats);
            
            _gameClient = gameClient;
            _playerIndex = place;
            InitFsm(place);
        }

        protected void InitFsm(int place)
        {
            // On the first call _fsm is still null when it is removed; on a later call the old
            // machine is taken out of the shared playerfsms list before the new one is added.
            var fsms = _model.GetList<FSM>("playerfsms", new List<FSM>());
            fsms.Remove(_fsm);
            _fsm = null;
            
            _fsm = CreateFsm(place, _model);
            _fsm.Name = $"Player{place}";
            
            fsms.Add(_fsm);
            _model.Set($"player_{place}_fsm", _fsm);
            _model.SilentSet("playerfsms", fsms);
            _model.Refresh("playerfsms");
            // The FSM is started through the path, so it enters Init on the first UpdateThis
            // rather than in the constructor.
            _path = CPath.Create().Action(StartFsm);
        }

        private FSM CreateFsm(int playerIndex, DynamicModel model)
        {
            FSM playerFsm = new FSM();

            playerFsm.Add(new SPInit(playerIndex, model));
            playerFsm.Add(new SPReady(playerIndex, model));
            playerFsm.Add(new SWait(playerIndex, model));
            playerFsm.Add(new SBetWait(playerIndex, model));
            playerFsm.Add(new SBet(playerIndex, model));
            playerFsm.Add(new SCancelBet(playerIndex, model));
            playerFsm.Add(new SPlay(playerIndex, model));
            playerFsm.Add(new STakeWait(playerIndex, model));
            playerFsm.Add(new STakeWin(playerIndex, model));
            playerFsm.Add(new SLose(playerIndex, model));
            playerFsm.Add(new SError(playerIndex, model));

            return playerFsm;
        }
        
        private void LogAction(string key, long value)
        {
            _logger.Info(_gameClient.AccountId, _gameClient.TokenHex, _playerIndex, key, value, CollectCommonData());
        }

        private string CollectCommonData()
        {
            return $"[Balance={BalanceReal}][Bet={CurrentBet}]";
        }
        
        private void StartFsm()
        {
            _fsm.Start("Init");
        }
        
        public void UpdateThis(float time)
        {
            if (_fsm == null)
            {
                return;
            }
            
            // The path runs first, so a press that comes due is seen by the FSM in the same tick.
            _path?.DoUpdate(time);
            _fsm.DoUpdate(time);
            
            // _lastPlayerState starts null, so the first state after starting also goes through
            // SetNewStateName.
            if(_lastPlayerState != _fsm.CurrentStateName)
                SetNewStateName(_fsm.CurrentStateName);
        }
        
        private void SetNewStateName(string stateName)
        {
            _lastPlayerState = stateName;

            // Dropping the old path cancels a press scheduled for the previous state, so it never
            // lands in the new one; states without a case get no press.
            _path = null;

            switch (stateName)
            {
                case "Ready":
                    // BetRate and CancelRate act as percentages. With BetRate 70, about 70% of
                    // entries into Ready schedule a press after 0 to MaxWaitBet seconds.
                    if (UnityEngine.Random.Range(0f, 100f) < TestCfg.Settings.BetRate)
                    {
                        _path = CPath.Create().Wait(UnityEngine.Random.Range(0f, TestCfg.Settings.MaxWaitBet)).Action(() => { _fsm.Invoke("OnDeviceEvent", ECustomInputCode.FirstButton, false); });
                    }
                    break;
                case "Bet":
                    if (UnityEngine.Random.Range(0f, 100f) < TestCfg.Settings.CancelRate)
                    {
                        _path = CPath.Create().Wait(UnityEngine.Random.Range(0.5f, TestCfg.Settings.MaxWaitCancelBet)).Action(() => { _fsm.Invoke("OnDeviceEvent", ECustomInputCode.FirstButton, false); });
                    }
                    break;
                case "Play":
                    // Play always schedules a DoubleButton press, and Error schedules a
                    // FirstButton press within 0 to 2 seconds.
                    _path = CPath.Create().Wait(UnityEngine.Random.Range(0f, TestCfg.Settings.MaxWaitTake)).Action(() => { _fsm.Invoke("OnDeviceEvent", ECustomInputCode.DoubleButton, false);});
                    break;
                case "Error":
                    _path = CPath.Create().Wait(UnityEngine.Random.Range(0f, 2f)).Action(() => { _fsm.Invoke("OnDeviceEvent", ECustomInputCode.FirstButton, false); });
                    break;
            }
        }
    }
}
