/*
 * Places this player's bet and routes the state machine from the outcome. Each entry creates a
 * fresh transaction id. The loop then sends one bet request at a time, and after a timeout the
 * state stays put, so the next tick resends with the same id. A successful reply records the
 * accepted bet and the balance for the later Play and Take checks. Each server status maps to a
 * target state and a statistics counter.
 */
using System;
using Google.Protobuf;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Helpers;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestBetAwait: SRocketTestBase
    {
        /// <summary>
        /// True while a bet request is waiting for its reply. It blocks new sends and is cleared in
        /// both callbacks.
        /// </summary>
        private bool _request;
        /// <summary>
        /// Kept for the whole stay in this state, so every retry carries the same id.
        /// </summary>
        private ByteString _trx;
        public override string StateName => "BetWait";

        protected override EPlayerState PlayerStateType => EPlayerState.StateBetAwait;

        public SRocketTestBetAwait(TestRocketPlayerCfg cfg): base(cfg)
        {
            AddEnter(Enter);
            AddLoop(Loop, 1f);
        }

        public void Enter()
        {
            _trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
        }

        public void Loop()
        {
            // The connection check is needed because the game request overload throws at once when
            // the client is not connected.
            if (_request || !PlayerData.Client.Client.IsConnected())
            {
                return;
            }
            PlaceBet();
        }

        public void PlaceBet()
        {
            // Only the first configured stake is used.
            var bet = PlayerData.Bets[0];
            
            // Stored before sending so that Play can tell whether the server state has moved past
            // the one this bet was placed in.
            PlayerData.LastBetStateId = State.UniqueId;
            
            _request = true;

            PlayerData.Statistic.AddStat(EPlayerStatsType.BetCountTry);
            // RetryPlaceBet grows with each attempt. It is reset only on success here or on
            // entering Ready.
            PlayerData.Statistic.AddStat(EPlayerStatsType.RetryPlaceBet);
            
            PlayerData.Client
                .Request(new PPilotGameRequest()
                {
                    Trx = _trx,
                    Bet = new PPilotBet()
                    {
                        Place = (uint)PlayerData.PlayerIndex,
                        Bet = bet
                    }
                })
                .Subscribe(
                    onNext: res =>
                    {
                        _request = false;

                        // An accepted reply that carries no bet is handled as losing this round.
                        if (res.Pilot == null || res.Pilot.Bet == null)
                        {
                            PlayerData.Statistic.AddStat(EPlayerStatsType.BetResponseNull);
                            LogError($"Bet is null, response: {res}");
                            Parent.Change("WaitNextRound");
                            return;
                        }

                        if (res.Pilot.Bet.IsLucky)
                        {
                            PlayerData.Statistic.AddStat(EPlayerStatsType.BetLucky);
                        }

                        PlayerData.Statistic.ResetStat(EPlayerStatsType.RetryPlaceBet);
                        PlayerData.PlayBet = res.Pilot.Bet;
                        // Balance already reflects this reply, because the client updates Model
                        // from the response before the callback runs. Play compares later balances
                        // against this value.
                        PlayerData.BalanceAfterBet = Balance;
                        
                        PlayerData.Statistic.AddStat(EPlayerStatsType.BetSum, bet);
                        PlayerData.Statistic.AddStat(EPlayerStatsType.BetCountSuccess);
                        
                        Parent.Change("Bet");
                    },
                    onError: err =>
                    {
                        _request = false;
                        if (err is GameTcpException<PPilotStatus> tcpException)
                        {
                            switch (tcpException.Status)
                            {
                                // The server already holds a bet for this place, so go straight to
                                // Play to take it.
                                case PPilotStatus.MoreOneBet:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.BetMoreOne);
                                    LogError("PLACE BET error - MoreOneBet: " + err.Message);
                                    Parent.Change("Play");
                                    return;
                                case PPilotStatus.WrongState:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.BetWrongState);
                                    Parent.Change("WaitNextRound");
                                    return;
                                case PPilotStatus.WrongBetState:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.BetWrongBetState);
                                    LogError("PLACE BET error - WrongBetState: " + err.Message, true);
                                    Parent.Change("WaitNextRound");
                                    return;
                                case PPilotStatus.InsufficientBalance:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.BetInsufficientBalance);
                                    Parent.Change("WaitNextRound");
                                    return;
                            }
                        }

                        // Timeout keeps the state. With _request cleared, the next loop tick
                        // resends.
                        if (err is TimeoutException)
                        {
                            PlayerData.Statistic.AddStat(EPlayerStatsType.BetTimeout);
                            return;
                        }

                        // Any other failure, including a status not listed above, ends the attempt
                        // for this round.
                        LogError("PLACE BET unknown Error " + err.Message, true);
                        PlayerData.Statistic.AddStat(EPlayerStatsType.BetUnknownError);
                        Parent.Change("WaitNextRound");
                    }
                );
        }
    }
}
