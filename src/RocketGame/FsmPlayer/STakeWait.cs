/*
 * Per-player "TakeWait" state that asks the server to take the player's bet at the current
 * multiplier and waits for the answer. On entry it sends a take request built from the local bet
 * and the current server tick. If sending fails before a request exists, a `CPath` retries after
 * 0.2 s; the path is advanced by the 0.1 s loop. A 0.5 s loop watches the server bet list and, if
 * a win appears there first, drops the pending request and applies that win. The reply, a known
 * error status or any other failure each pick the next state from the current round phase.
 */
using System;
using System.Linq;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Internal;
using SolreTec;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace RocketGame.FsmPlayer
{
    public class STakeWait : AStatePlayerBaseRocket
    {
        public override string StateName => "TakeWait";

        /// <summary>
        /// Holds the subscription to the pending take request; `Exit`, `OnDisconnect` and the
        /// bet-list check dispose it.
        /// </summary>
        private IDisposable _request;
        /// <summary>
        /// Retry timer used only after a synchronous send failure; `UpdateState` advances it.
        /// </summary>
        CPath _path;

        public STakeWait(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddExit(Exit);
            
            AddLoop(UpdateState, 0.1f);
            AddLoop(CheckPilotBet, 0.5f);

            Bind("OnDisconnect", OnDisconnect);
        }

        public void Enter()
        {
            // A take cannot be built without a local bet, so the player is returned to "Play".
            if (PilotBet == null)
            {
                PlayerLogError("Local bet is NULL!");
                Parent.Change("Play");
                return;
            }

            TakeBet();
        }

        void Exit()
        {
            _request?.Dispose();
        }

        void CheckPilotBet()
        {
            // Matches the server bet on both seat and id. A win outside the Bet phase means the
            // take has already happened server-side.
            var bet = CurrentPilotBets.FirstOrDefault(b => b.Place == PlayerIndex && PilotBet.Id == b.Id);
            if (bet != null && State.GameState != PEventGameState.Bet && bet.Win > 0)
            {
                PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in TakeWait state: {bet}");
                Stats.AddStat("BetIncorrectlyHandleStateTakeWait");

                // Disposing the request before applying the bet keeps a late reply from applying
                // it a second time.
                OnDisconnect();
                ApplyPlayerBet(bet);
            }
        }

        public void OnDisconnect()
        {
            _request?.Dispose();
        }

        public void UpdateState()
        {
            // Advances by the fixed loop interval of 0.1 s, not by the real elapsed time.
            _path?.DoUpdate(.1f);
        }

        void TakeBet()
        {
            try
            {
                TakeBetRequest();
            }
            catch (Exception ex)
            {
                PlayerLogError($"{ex}");
                // After 0.2 s the path calls `TakeBet` again, so retries continue for as long as
                // sending keeps throwing.
                _path = CPath.Create().Wait(.2f).Action(TakeBet);
            }
        }

        void TakeBetRequest()
        {
            // Throwing here is caught in `TakeBet`, which schedules a retry.
            if (!GameClient.Connected)
            {
                Stats.AddStat("TakeBetGameClientNotConnected");
                throw new Exception($"TakeBet Error: [GamePilotClient is not connected]");
            }

            PlayerLogInfo($"TAKING BET: {PilotBet}", "yellow");

            Stats.AddStat("TakeBetTryCount");
            // Saved before sending so that `CheckBalance` can compare it with the balances in the
            // reply.
            var balanceBefore = BalanceReal;
            _request = Client.Request(
                    new PPilotGameRequest
                    {
                        Take = new PPilotTake
                        {
                            Place = PilotBet.Place,
                            Id = PilotBet.Id,
                            Value = State.Value,
                            Tick = State.Tick
                        },
                    },
                    GetBalanceRequest())
                .OnErrorRetry((Exception error) =>
                    {
                        // These three error types are rethrown from the retry callback. Other
                        // errors are logged and retried up to 10 times, 250 ms apart.
                        if (error is GameTcpException<PPilotStatus> || error is TcpException || error is DisconnectException) throw error;
                        PlayerLogWarn($"TAKE BET RETRY: {error}");
                    }, 10,
                    TimeSpan.FromMilliseconds(250))
                .ObserveOnMainThread().Subscribe(res =>
                {
                    // A reply without a bet is checked with a win of 0.
                    CheckBalance((long)(res.Pilot.Bet?.Win ?? 0ul), balanceBefore, res.Balances, "TakeBet", res.IsExpired);

                    PilotBet = res.Pilot.Bet;

                    if (res.Pilot.Bet != null)
                    {
                        Stats.AddStat("TakeBetSuccess");
                        Stats.AddStat("TakeBetWin", (long)res.Pilot.Bet.Win);
                        PlayerLogInfo($"TAKE BET SUCCESS", "green");
                        ApplyPlayerBet(res.Pilot.Bet);
                    }
                    else
                    {
                        Stats.AddStat("TakeBetResponseBetNULL");

                        // Balances are applied only when the reply carries some and is not
                        // expired.
                        if (res.Balances.Count > 0 && !res.IsExpired)
                        {
                            Model.EventManager.Invoke("OnUpdateBalance", res.Balances);
                        }

                        Parent.Change(ReturnStateAfterTake());
                    }
                }, err =>
                {
                    PlayerLogError($"TAKE BET ERROR: {err}", "red");

                    switch (err)
                    {
                        case GameTcpException<PPilotStatus> gte:
                            Stats.AddStat($"TakeBetError{gte.Status}");
                            // WrongState means the round can no longer be taken, so the player
                            // goes to "Lose".
                            if (gte.Status == PPilotStatus.WrongState)
                            {
                                Parent.Change("Lose");
                                return;
                            }

                            if (gte.Status == PPilotStatus.WrongBetState)
                            {
                                // Clearing the path and the request stops both retry routes before
                                // leaving.
                                _path = null;
                                OnDisconnect();
                                Parent.Change(ReturnStateAfterTake());
                                return;
                            }

                            break;
                    }

                    // Reached for any other status and for non-server errors.
                    Parent.Change(ReturnState());
                });
        }

        protected virtual void ApplyPlayerBet(PPilotBet bet)
        {
            PilotBet = bet;
  
            // The taken bet is also inserted into the bot list as an entry built from the bet and
            // this seat.
            var newBot = RocketUtils.CreateBot(bet, PlayerIndex);
            RocketUtils.InsertBot(newBot);
            
            Model.EventManager.Invoke("OnManDropPlayer", bet.Win, newBot.Name, "", (int) bet.Place);
            
            Parent.Change("Take");
        }

        /// <summary>
        /// Bet goes to "Ready", Play goes back to "Play", and any other phase goes to "Lose".
        /// </summary>
        protected override string ReturnState() => State.GameState switch
        {
            PEventGameState.Bet => "Ready",
            PEventGameState.Play => "Play",
            _ => "Lose"
        };

        /// <summary>
        /// If the round is still flying the player waits it out in "Wait"; otherwise the player
        /// returns to "Ready".
        /// </summary>
        protected string ReturnStateAfterTake() => State.GameState == PEventGameState.Play ? "Wait" : "Ready";
    }
}
