/*
 * Sends the take request for PlayBet using the latest server Value and Tick, and moves to
 * WaitNextRound on a result. The loop sends requests one at a time and resends with the same
 * transaction id after a timeout. If a refresh shows the game has left Play, the in-flight
 * subscription is disposed and the player leaves, so a late reply no longer drives a transition.
 */
using System;
using Google.Protobuf;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestTakeAwait: SRocketTestBase
    {
        private bool _request;
        /// <summary>
        /// Subscription of the pending take. Disposing it drops the reply callbacks when the round
        /// leaves Play.
        /// </summary>
        private IDisposable _requestOperation;
        private ByteString _trx;
        public override string StateName => "Take";
        protected override EPlayerState PlayerStateType => EPlayerState.StateTakeAwait;

        public SRocketTestTakeAwait(TestRocketPlayerCfg cfg) : base(cfg)
        {
            AddEnter(Enter);
            AddLoop(Loop, 1f);
        }

        public void Enter()
        {
            _trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray());

            // Without a stored bet there is nothing to take, so the round is given up.
            if (PlayerData.PlayBet == null)
            {
                Parent.Change("WaitNextRound");
            }
        }

        public void Loop()
        {
            if (_request || !PlayerData.Client.Client.IsConnected())
            {
                return;
            }
            TakeBet();
        }

        protected override void RefreshState(PPilotState state)
        {
            base.RefreshState(state);

            if (state.GameState != PEventGameState.Play)
            {
                // Disposed before leaving so the pending reply cannot fire a second transition.
                // _request is cleared for the next entry.
                _requestOperation?.Dispose();
                _request = false;
                PlayerData.Statistic.AddStat(EPlayerStatsType.TakeLeaveState);
                
                Parent.Change("WaitNextRound");
            }
        }

        public void TakeBet()
        {
            var balance = Balance;
            _request = true;
            
            PlayerData.Statistic.AddStat(EPlayerStatsType.TakeCountTry);
            // RetryTake counts attempts and is reset on entering Ready.
            PlayerData.Statistic.AddStat(EPlayerStatsType.RetryTake);

            // Value and Tick come from the latest refreshed state, so a resend after a timeout
            // carries newer numbers with the same transaction id.
            _requestOperation = PlayerData.Client
                .Request(new PPilotGameRequest()
                {
                    Trx = _trx,
                    Take = new PPilotTake()
                    {
                        Place = PlayerData.PlayBet.Place,
                        Id = PlayerData.PlayBet.Id,
                        Value = State.Value,
                        Tick = State.Tick
                    }
                })
                .Subscribe(
                    onNext: res =>
                    {
                        _request = false;

                        // Win is converted to long for the statistics counter.
                        PlayerData.Statistic.AddStat(EPlayerStatsType.TakeWin, (long)res.Pilot.Bet.Win);
                        PlayerData.Statistic.AddStat(EPlayerStatsType.TakeCountSuccess);
                        
                        Parent.Change("WaitNextRound");
                    },
                    onError: err =>
                    {
                        _request = false;
                        if (err is GameTcpException<PPilotStatus> tcpException)
                        {
                            switch (tcpException.Status)
                            {
                                case PPilotStatus.WrongState:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.TakeWrongState);
                                    Parent.Change("WaitNextRound");
                                    return;
                                case PPilotStatus.WrongBetState:
                                    LogError("TAKE wrong bet state " + err.Message, true);
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.TakeWrongBetState);
                                    // FastTake makes Play retry the take at once instead of
                                    // waiting for a new random delay.
                                    PlayerData.FastTake = true;

                                    // The player returns to Play only while the round is still in
                                    // the Play phase. Otherwise the round is over.
                                    Parent.Change(State.GameState == PEventGameState.Play ? "Play" : "WaitNextRound");
                                    return;
                            }
                        }

                        // Timeout keeps the state, and the next loop tick resends.
                        if (err is TimeoutException)
                        {
                            PlayerData.Statistic.AddStat(EPlayerStatsType.TakeTimeout);
                            return;
                        }

                        LogError("TAKE unknown Error " + err.Message, true);
                        PlayerData.Statistic.AddStat(EPlayerStatsType.TakeUnknownError);
                        Parent.Change("WaitNextRound");
                    }
                );
        }
    }
}
