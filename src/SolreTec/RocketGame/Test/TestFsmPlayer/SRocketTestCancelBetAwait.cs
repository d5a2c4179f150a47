/*
 * Cancels the bet that BetWait stored in PlayBet, with one transaction id per stay in this state.
 * The loop sends at most one request at a time and retries after a timeout. Success returns the
 * player to Ready, which clears PlayBet. Server refusals move the player to Play or WaitNextRound.
 */
using System;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using Google.Protobuf;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestCancelBetAwait: SRocketTestBase
    {
        /// <summary>
        /// Set while a cancel request is in flight, so the loop does not send another.
        /// </summary>
        private bool _request;
        private ByteString _trx;
        public override string StateName => "CancelBetWait";

        protected override EPlayerState PlayerStateType => EPlayerState.StateCancelBetAwait;

        public SRocketTestCancelBetAwait(TestRocketPlayerCfg cfg): base(cfg)
        {
            AddEnter(Enter);
            AddLoop(Loop, 1f);
        }

        public void Enter()
        {
            // A new id is made on each entry, and retries after a timeout reuse it.
            _trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
        }

        public void Loop()
        {
            if (_request || !PlayerData.Client.Client.IsConnected())
            {
                return;
            }
            CancelBet();
        }

        public void CancelBet()
        {
            _request = true;
            
            PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetCountTry);
            // RetryCancel counts attempts since the last success. It is reset on success and on
            // entering Ready.
            PlayerData.Statistic.AddStat(EPlayerStatsType.RetryCancel);

            // PlayBet comes from the successful bet reply that led into Bet and then into this
            // state.
            PlayerData.Client
                .Request(new PPilotGameRequest()
                {
                    Trx = _trx,
                    UnBet = new PPilotUnBet()
                    {
                        Place = (uint)PlayerData.PlayerIndex,
                        Id = PlayerData.PlayBet.Id,
                    }
                })
                .Subscribe(
                    onNext: res =>
                    {
                        _request = false;
                        PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetCountSuccess);
                        PlayerData.Statistic.ResetStat(EPlayerStatsType.RetryCancel);
                        // Ready resets the retry counters and clears PlayBet before the next bet.
                        Parent.Change("Ready");
                    },
                    onError: err =>
                    {
                        _request = false;
                        if (err is GameTcpException<PPilotStatus> tcpException)
                        {
                            switch (tcpException.Status)
                            {
                                // After WrongState the player continues to Play with the bet still
                                // placed.
                                case PPilotStatus.WrongState:
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetWrongState);
                                    Parent.Change("Play");
                                    return;
                                case PPilotStatus.WrongBetState:
                                    LogError("CANCEL BET error: " + err.Message, true);
                                    PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetWrongBetState);

                                    Parent.Change("WaitNextRound");
                                    return;
                            }
                        }

                        // On timeout the state is kept and the next tick retries.
                        if (err is TimeoutException)
                        {
                            PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetTimeout);
                            return;
                        }

                        LogError("CANCEL BET unknown Error " + err.Message, true);
                        PlayerData.Statistic.AddStat(EPlayerStatsType.CancelBetUnknownError);
                        Parent.Change("WaitNextRound");
                    }
                );
        }
    }
}
