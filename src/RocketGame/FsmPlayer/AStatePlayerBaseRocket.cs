/*
 * Runs one player seat of a round-based betting game as a finite-state machine that follows the
 * shared round state in the model. RocketPlayerMain builds the state set for a seat and forwards
 * model events into it by name. Each state derives from AStatePlayerBaseRocket, which binds those
 * names to handlers and maps the round phases Bet, Play and Win onto overridable setters. BetWait
 * and BetCancel send place and cancel requests with a balance request attached. They record
 * whether the balance moved as expected, then change state by name through Parent.Change. Per-seat
 * values live under Field(...) keys and round-wide values under plain model keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Collections;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Utils;
using Translation = org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Internal;
using RocketGame.UI.Players;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.Stats;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.SingleGames;
using SolreTec.GameStats;
using SolreTec.SingleGameCommon.Players;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;
using UnityEngine;

namespace RocketGame.FsmPlayer
{
    /// <summary>
    /// Base for every state added in CreatePlayerFsm; its constructor runs before each subclass
    /// adds its own enter, exit and bindings.
    /// </summary>
    public abstract class AStatePlayerBaseRocket : AStatePlayerBase
    {
        /// <summary>
        /// Inactivity threshold: 300 seconds, five minutes, since LastInputTime before
        /// BetDegradationBlock turns true.
        /// </summary>
        public const double DetectInactiveSeconds = 300;

        /// <summary>
        /// Per-seat stats object; SPInit stores one on enter, and until then the getter returns
        /// whatever the model holds under this key.
        /// </summary>
        protected GameStats Stats
        {
            get => Model.Get<GameStats>(Field("GameStats"));
            set => Model.Set(Field("GameStats"), value);
        }

        protected AStatePlayerBaseRocket(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterStats);
            Bind("OnStateChanged", OnStateChanged);
            Bind<PGameEvent>("OnGameEvent", OnGameEvent);
            Bind("OnBetDefaultChanged", OnBetDefaultChanged);
            Bind("OnLuckyBetEnd", OnLuckyBetEnd);
        }

        protected void EnterStats()
        {
            // Records the name of the state being entered as the timed action "CurrentState".
            Stats.AddTimedAction("CurrentState", StateName, 0, false);
        }

        /// <summary>
        /// Read from a model-wide key, so every seat uses the same requester.
        /// </summary>
        protected IGameClientRequester<PPilotGameRequest> Client =>
            Model.Get<IGameClientRequester<PPilotGameRequest>>("RocketGameClient");

        /// <summary>
        /// Shared round snapshot; it can be null before the first one arrives, which only
        /// OnStateChanged and GetLogMsg check.
        /// </summary>
        public PPilotState State => Model.Get<PPilotState>("State");

        public EPilotPlayerStateType Status
        {
            get => Model.Get(Field("Status"), EPilotPlayerStateType.Empty);
            set => Model.Set(Field("Status"), value);
        }

        /// <summary>
        /// Stored under a model-wide key, not Field(...), so all seats read and write the same
        /// value; nonzero while a lucky bet is pending.
        /// </summary>
        public long BalanceLuckyOffset
        {
            get => Model.GetLong("BalanceLuckyOffset", 0);
            set => Model.Set("BalanceLuckyOffset", value);
        }

        public PPilotBet PilotBet
        {
            get => Model.Get<PPilotBet>(Field("PilotBet"));
            set => Model.Set(Field("PilotBet"), value);
        }

        /// <summary>
        /// All bets of the round, not just this seat's; a new empty list comes back when the key is
        /// missing.
        /// </summary>
        public List<PPilotBet> CurrentPilotBets
        {
            get => Model.Get("PilotPlayerBets", new List<PPilotBet>());
            set => Model.Set("PilotPlayerBets", value);
        }

        /// <summary>
        /// For example, a LastInputTime 301 seconds ago gives true; LastInputTime is reset by
        /// positive cash-ins and default-bet changes.
        /// </summary>
        protected bool BetDegradationBlock => (DateTime.Now - LastInputTime).TotalSeconds > DetectInactiveSeconds;

        /// <summary>
        /// Set to true each time BetWait is entered, before the bet request goes out.
        /// </summary>
        public bool IsNeedCheckBetOnWait
        {
            get => Model.GetBool("IsNeedCheckBetOnWait", false);
            set => Model.Set("IsNeedCheckBetOnWait", value);
        }

        /// <summary>
        /// StateChanged runs for every non-null state; then Bet, Play and Win reach the phase
        /// setters, with Win mapped to SetLoseState, and other phases reach StateChanged only.
        /// </summary>
        public void OnStateChanged()
        {
            var state = State;
            if (state == null)
            {
                return;
            }

            StateChanged(state);
            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetState();
                    break;
                case PEventGameState.Play:
                    SetPlayState();
                    break;
                case PEventGameState.Win:
                    SetLoseState();
                    break;
            }
        }

        /// <summary>
        /// No-op by default; states override these three to pick their next state.
        /// </summary>
        protected virtual void SetBetState()
        {
        }

        protected virtual void SetPlayState()
        {
        }

        protected virtual void SetLoseState()
        {
        }

        /// <summary>
        /// Adjusts BetIndex so the bet suits the player: reset after inactivity, reset when real
        /// balance is zero and the bet is above the default, otherwise step down to the largest
        /// affordable bet.
        /// </summary>
        public void CheckBetDegradation()
        {
            if (BetDegradationBlock)
            {
                SetDefaultBet();
            }
            else if (BalanceReal == 0 && Bet >= Model.GetInt("BetDefault"))
            {
                // With zero balance and a bet exactly at the default, nothing changes.
                if (Bet != Model.GetInt("BetDefault"))
                {
                    SetDefaultBet();
                }
            }
            else
            {
                // Uses the per-seat "Balance" field, not BalanceReal; zero real balance with a bet
                // below the default also lands here.
                var balance = Model.GetLong(Field("Balance"));
                if (balance >= Bet)
                {
                    return;
                }

                // Example: BetArray {10,20,50,100}, balance 35, Bet 50 gives filtered {10,20}, so
                // min 20 and BetIndex 1; balance 5 leaves filtered empty and falls back to the
                // smallest, index 0. An empty array makes Min throw.
                var array = Model.Get<int[]>("BetArray");
                var filtered = array.Where(b => balance >= b).ToList();
                var min = array.Min();
                if (filtered.Count != 0)
                {
                    min = filtered.Max();
                }

                // IndexOf returns the first position, so duplicate values resolve to the earliest
                // index.
                BetIndex = array.ToList().IndexOf(min);
            }
        }

        protected virtual void StateChanged(PPilotState state)
        {
        }

        /// <summary>
        /// Fallback target after a failed request: "Ready" while the round still takes bets,
        /// otherwise "Wait"; State must be non-null here.
        /// </summary>
        protected virtual string ReturnState()
        {
            if (State.GameState == PEventGameState.Bet)
            {
                return "Ready";
            }

            return "Wait";
        }

        /// <summary>
        /// Keeps the server bet and adds a bot built from it for this seat; SCancelBet removes it
        /// with RemoveBot.
        /// </summary>
        protected void SetPlayerBet(PPilotBet bet)
        {
            PilotBet = bet;
            RocketUtils.InsertBot(RocketUtils.CreateBot(bet, PlayerIndex));
        }

        /// <summary>
        /// Matches this seat's first bet in the current round, by UniqueId, that is not cancelled;
        /// Accept and other statuses all count.
        /// </summary>
        protected bool TryFindPlayerBet(out PPilotBet bet)
        {
            bet = CurrentPilotBets.FirstOrDefault(b =>
                b.Place == PlayerIndex && b.StateId == State.UniqueId && b.Status != PPilotBetStatus.Cancel);
            return bet != null;
        }

        /// <summary>
        /// Attached to every game request so the response carries balances; PlayersCount is cast to
        /// uint.
        /// </summary>
        protected PClientRequest GetBalanceRequest()
        {
            return new PClientRequest
            {
                Module = PModule.PGamesPilot,
                PlayersCount = new PPlayersCount {PlayerCount = (uint) Model.GetInt("PlayersCount")},
            };
        }

        /// <summary>
        /// Latched by Field("SetDefaultBet") so the reset happens once until OnBetDefaultChanged
        /// clears the flag; a default missing from BetArray gives index 0.
        /// </summary>
        protected void SetDefaultBet()
        {
            if (Model.GetBool(Field("SetDefaultBet")))
            {
                return;
            }

            var pref = Model.GetInt("BetDefault");
            BetIndex = BetArray.Contains(pref) ? StaticUtils.IndexOf(BetArray, pref) : 0;
            Model.Set(Field("SetDefaultBet"), true);
        }

        /// <summary>
        /// Only records stats and never changes the balance. The after-value is the local
        /// BalanceReal when isExpiredBalance is true, else the response value for this seat.
        /// Example: before 1000, response 950, goal 50 gives |950-1000| = 50, so no error is
        /// recorded.
        /// </summary>
        protected void CheckBalance(long balanceDeltaGoal, long balanceBefore, RepeatedField<PBalance> balances,
            string statPrefix, bool isExpiredBalance)
        {
            var pb = balances.FirstOrDefault(b => b.Place == PlayerIndex);
            if (pb == null)
            {
                Stats.AddStat(statPrefix + "ErrorBalanceResponseNotFound");
                return;
            }

            if (Math.Abs((long) (isExpiredBalance ? (ulong) BalanceReal : pb.Value) - balanceBefore) != balanceDeltaGoal)
            {
                Stats.AddStat(statPrefix + "ErrorBalanceDelta");
            }
        }

        /// <summary>
        /// Ends a lucky bet: the held-back amount goes back into BalanceOffset only while the
        /// offset is negative. For example, -50 plus 50 gives 0; then the pending amount is cleared
        /// either way.
        /// </summary>
        private void OnLuckyBetEnd()
        {
            Model.EventManager.Invoke(Event("BalanceUpAnim"));
            if (BalanceOffset < 0)
            {
                BalanceOffset += BalanceLuckyOffset;
            }

            BalanceLuckyOffset = 0;
        }

        private void OnGameEvent(PGameEvent ev)
        {
            // Only a positive cash-in for this seat counts as player input for the inactivity
            // timer; cash-outs do not.
            if (ev.Balance != null && ev.Balance.Place == PlayerIndex && ev.Balance.Amount > 0)
            {
                LastInputTime = DateTime.Now;
            }

            LogGameEvent(ev);
        }

        private void LogGameEvent(PGameEvent ev)
        {
            if (ev.Balance != null && ev.Balance.Place == PlayerIndex)
            {
                // An amount of zero is counted as a cash-out with sum 0.
                if (ev.Balance.Amount > 0)
                {
                    Stats.AddStat("GameEventCashIn");
                    Stats.AddStat("GameEventCashInSum", ev.Balance.Amount);
                }
                else
                {
                    Stats.AddStat("GameEventCashOut");
                    Stats.AddStat("GameEventCashOutSum", Math.Abs(ev.Balance.Amount));
                }
            }

            if (ev.Jackpot != null && ev.Jackpot.Place == PlayerIndex)
            {
                Stats.AddStat("GameEventJackpot");
                Stats.AddStat("GameEventJackpotSum", ev.Jackpot.Amount);
            }

            if (ev.FinalBonus != null && ev.FinalBonus.Place == PlayerIndex)
            {
                Stats.AddStat("GameEventFinalBonus");
                Stats.AddStat("GameEventFinalBonusSum", ev.FinalBonus.Amount);
            }

            // Global jackpots count only when the event's token equals this client's token and the
            // place is this seat.
            if (ev.GlobalJackpot != null && ev.GlobalJackpot.Token.Equals(GameClient.GetToken()) &&
                ev.GlobalJackpot.Place == PlayerIndex)
            {
                Stats.AddStat("GameEventJackpotGlobal");
                Stats.AddStat("GameEventJackpotGlobalSum", ev.GlobalJackpot.Amount);
            }
        }

        /// <summary>
        /// A new default bet counts as input and re-arms SetDefaultBet so the next degradation can
        /// apply it.
        /// </summary>
        private void OnBetDefaultChanged()
        {
            LastInputTime = DateTime.Now;
            Model.Set(Field("SetDefaultBet"), false);
        }

        protected override string GetLogMsg(string message)
        {
            // Null-conditional access keeps logging usable before any round state exists, printing
            // empty values.
            return
                $"{base.GetLogMsg(message)}[StateId={State?.Id}][StateUniqId={State?.UniqueId}][State.Status={State?.GameState}][PlayerStatus={Status}][PlayerState={Parent.CurrentStateName}]";
        }
    }

    /// <summary>
    /// Seat component that builds the state machine for one player and relays model events into it
    /// by name.
    /// </summary>
    public class RocketPlayerMain : PlayerMain
    {
        [SerializeField] private RocketPlayer _rocketPlayer;
        /// <summary>
        /// -1 marks that no default bet has been seen yet.
        /// </summary>
        private int _lastBetDefault = -1;

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PGameEvent>("OnGameEvent", OnGameEvent);
            AutoBind("OnBetDefaultChanged", OnBetDefaultChanged);
            AutoBind<int>("OnLuckyBetEnd", OnLuckyBetEnd);
        }

        /// <summary>
        /// Registers the states whose StateName values are used by Parent.Change, such as "Init",
        /// "Ready", "Wait", "BetWait", "Bet", "BetCancel", "Play" and "Error".
        /// </summary>
        protected override FSM CreatePlayerFsm(int playerIndex)
        {
            var fsm = new FSM();
            fsm.Add(new SPInit(playerIndex, Settings.Model));
            fsm.Add(new SPReady(playerIndex, Settings.Model));
            fsm.Add(new SWait(playerIndex, Settings.Model));
            fsm.Add(new SBetWait(playerIndex, Settings.Model));
            fsm.Add(new SBet(playerIndex, Settings.Model));
            fsm.Add(new SCancelBet(playerIndex, Settings.Model));
            fsm.Add(new SPlay(playerIndex, Settings.Model));
            fsm.Add(new STakeWait(playerIndex, Settings.Model));
            fsm.Add(new STakeWin(playerIndex, Settings.Model));
            fsm.Add(new SLose(playerIndex, Settings.Model));
            fsm.Add(new SError(playerIndex, Settings.Model));
            return fsm;
        }

        protected void OnGameEvent(PGameEvent ev)
        {
            Fsm.Invoke("OnGameEvent", ev);
        }

        public override void SetBorderSettings(int all, int current)
        {
            base.SetBorderSettings(all, current);
            _rocketPlayer.SetBorderSettings(all, current);
        }

        /// <summary>
        /// The first observed default is only remembered; later values that differ are forwarded.
        /// Example: 10 is stored silently, then 20 is forwarded, then a repeated 20 is ignored.
        /// </summary>
        protected void OnBetDefaultChanged()
        {
            var betDefault = Model.GetInt("BetDefault");
            if (betDefault != _lastBetDefault)
            {
                if (_lastBetDefault == -1)
                {
                    _lastBetDefault = betDefault;
                }
                else
                {
                    Fsm.Invoke("OnBetDefaultChanged");
                }

                _lastBetDefault = betDefault;
            }
        }

        /// <summary>
        /// Relays the end of a lucky bet only to the seat whose index matches the event argument.
        /// </summary>
        protected void OnLuckyBetEnd(int playerIndex)
        {
            if (playerIndex == Index)
            {
                Fsm.Invoke("OnLuckyBetEnd");
            }
        }
    }

    /// <summary>
    /// The seat holds an accepted bet and waits for the round to start; leaving it happens on a
    /// phase change or on a cancel press.
    /// </summary>
    public class SBet : AStatePlayerBaseRocket
    {
        public override string StateName => "Bet";

        public SBet(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddExit();
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.WaitPlay;
            // Copies the accepted bet amount into "PlayBet", or 0 when PilotBet is null.
            Model.Set(Field("PlayBet"), (long) (PilotBet?.Bet ?? 0));
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Acts on the release (false) of the first button; cancelling is refused while a lucky
            // bet is pending.
            if (!value && key == ECustomInputCode.FirstButton)
            {
                if (BalanceLuckyOffset != 0)
                {
                    return;
                }

                // The button value is forced off before switching to BetCancel.
                PlayerDevice?.HardSetBtnValue(ECustomInputCode.FirstButton, false);
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                Parent.Change("BetCancel");
            }
        }

        /// <summary>
        /// Win goes to Lose and Play to Play; the Bet phase keeps the seat here because SetBetState
        /// is not overridden.
        /// </summary>
        protected override void SetLoseState()
        {
            Parent.Change("Lose");
        }

        protected override void SetPlayState()
        {
            Parent.Change("Play");
        }
    }

    /// <summary>
    /// Sends the bet request and waits for the server's answer, moving to Bet, Wait, Error or the
    /// fallback state.
    /// </summary>
    public class SBetWait : AStatePlayerBaseRocket
    {
        public override string StateName => "BetWait";
        /// <summary>
        /// Transaction id made once per entry, so every retry of the same request carries the same
        /// id.
        /// </summary>
        private ByteString _trx;
        /// <summary>
        /// Request subscription; it is disposed on exit, on disconnect and when the phase moves on.
        /// </summary>
        private IDisposable _request;

        public SBetWait(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(CreateTrx);
            AddExit(Exit);
            Bind("OnDisconnect", DisposeRequest);
        }

        public void CreateTrx()
        {
            IsNeedCheckBetOnWait = true;
            _trx = ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
            PlaceBet();
        }

        private void Exit()
        {
            _request?.Dispose();
        }

        public void DisposeRequest()
        {
            _request?.Dispose();
        }


        public void PlaceBet()
        {
            // Without a connection no request is sent and the seat returns to its fallback state.
            if (!GameClient.Connected)
            {
                Stats.AddStat("PlaceBetGameClientNotConnected");
                Parent.Change(ReturnState());
                return;
            }

            PlayerLogInfo($"PLACING BET: {Bet}", "yellow");
            Stats.AddStat("PlaceBetTryCount");
            // Balance captured before the request so CheckBalance can measure the change.
            var balanceBefore = BalanceReal;
            _request = Client.Request(new PPilotGameRequest
            {
                Trx = _trx,
                Bet = new PPilotBet
                {
                    Place = (uint) PlayerIndex,
                    Bet = (uint) Bet,
                },
            }, GetBalanceRequest()).OnErrorRetry<PClientResponse, Exception>((error) =>
            {
                // Server status, TCP and disconnect errors are rethrown so they skip retrying and
                // go straight to the error handler; other errors retry up to 8 times, 500 ms
                // apart.
                if (error is GameTcpException<PPilotStatus> || error is TcpException || error is DisconnectException)
                {
                    throw error;
                }

                PlayerLogWarn($"PLACE BET RETRY: {error}");
            }, 8, TimeSpan.FromMilliseconds(500)).ObserveOnMainThread().Subscribe(res =>
            {
                // A response without a bet means nothing was placed, so the balance is expected to
                // stay the same (goal 0).
                if (res.Pilot.Bet == null)
                {
                    Stats.AddStat("PlaceBetErrorNull");
                    GoToWait();
                    CheckBalance(0, balanceBefore, res.Balances, "PlaceBetErrorNull", res.IsExpired);
                    return;
                }

                PlayerLogInfo("PLACE BET SUCCESS", "green");
                Stats.AddStat("PlaceBetSuccess");
                // For a lucky bet the expected balance change is 0; the bet is taken from
                // BalanceOffset and remembered in BalanceLuckyOffset so OnLuckyBetEnd can give it
                // back.
                if (res.Pilot.Bet.IsLucky)
                {
                    Stats.AddStat("PlaceBetLucky");
                    CheckBalance(0, balanceBefore, res.Balances, "PlaceBetLucky", res.IsExpired);
                    BalanceLuckyOffset = Bet;
                    BalanceOffset -= Bet;
                    Model.EventManager.Invoke(Event("OnLuckyBetEvent"));
                }
                else
                {
                    CheckBalance(Bet, balanceBefore, res.Balances, "PlaceBet", res.IsExpired);
                    Stats.AddStat("PlaceBetSum", (long) res.Pilot.Bet.Bet);
                }

                // Balances are pushed only when present and not expired.
                if (res.Balances.Count > 0 && !res.IsExpired)
                {
                    Model.EventManager.Invoke("OnUpdateBalance", res.Balances);
                }

                SetPlayerBet(res.Pilot.Bet);
                Parent.Change("Bet");
            }, err =>
            {
                PlayerLogError($"PLACE BET ERROR: {err}", "red");
                if (err is GameTcpException<PPilotStatus> ex)
                {
                    Stats.AddStat("PlaceBetError" + ex.Status);
                    switch (ex.Status)
                    {
                        // Insufficient balance shows the translated balance message in the Error
                        // state.
                        case PPilotStatus.InsufficientBalance:
                            Model.Set(Field("Error"), Translation.Text.Get("app.error.balance"));
                            Parent.Change("Error");
                            return;
                        // These statuses may still mean the bet was recorded, so the round's bet
                        // list decides between Bet and Wait.
                        case PPilotStatus.NotFound:
                        case PPilotStatus.IncorrectRequest:
                        case PPilotStatus.AlreadyPlayed:
                            if (TryFindPlayerBet(out var bet))
                            {
                                Stats.AddStat("BetIncorrectlyHandleStateBetWait");
                                PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in BetWait state: {bet}");
                                SetPlayerBet(bet);
                                Parent.Change("Bet");
                            }
                            else
                            {
                                GoToWait();
                            }

                            return;
                    }

                    // Other server statuses go to the fallback state.
                    Parent.Change(ReturnState());
                    return;
                }

                // Errors that are not server statuses also raise the help event and record a stat
                // that includes the error message.
                Model.EventManager.Invoke(Event("HelpHardSetActive"), true);
                Stats.AddStat("PlaceBetErrorUnknown" + err.Message);
                Parent.Change(ReturnState());
            });
        }

        /// <summary>
        /// The round moved on while waiting, so the pending request is dropped and the seat waits.
        /// </summary>
        protected override void SetLoseState()
        {
            DisposeRequest();
            GoToWait();
        }

        protected override void SetPlayState()
        {
            DisposeRequest();
            GoToWait();
        }

        private void GoToWait()
        {
            Parent.Change("Wait");
        }
    }

    /// <summary>
    /// Sends the cancel for PilotBet, which SBet holds, and returns to Ready on success or to a
    /// state chosen from the round.
    /// </summary>
    public class SCancelBet : AStatePlayerBaseRocket
    {
        private IDisposable _request;
        public override string StateName => "BetCancel";

        public SCancelBet(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddExit(Exit);
            Bind("OnDisconnect", OnDisconnect);
        }

        public void Enter()
        {
            CancelBet();
        }

        private void Exit()
        {
            _request?.Dispose();
        }

        public void OnDisconnect()
        {
            _request?.Dispose();
        }

        private void CancelBet()
        {
            // Without a connection the bet stays in place and the seat goes back to Bet.
            if (!GameClient.Connected)
            {
                Stats.AddStat("CancelBetGameClientNotConnected");
                Parent.Change("Bet");
                return;
            }

            PlayerLogInfo($"CANCELING BET: {PilotBet}", "yellow");
            Stats.AddStat("CancelBetTryCount");
            var balanceBefore = BalanceReal;
            _request = Client.Request(new PPilotGameRequest
            {
                UnBet = new PPilotUnBet
                {
                    Place = PilotBet.Place,
                    Id = PilotBet.Id
                }
            }, GetBalanceRequest()).OnErrorRetry<PClientResponse, Exception>((error) =>
            {
                if (error is GameTcpException<PPilotStatus> || error is TcpException ||
                    error is DisconnectException)
                {
                    throw error;
                }

                PlayerLogWarn($"CANCEL BET RETRY: {error}");
            }, 8, TimeSpan.FromMilliseconds(500)).ObserveOnMainThread().Subscribe((res) =>
            {
                // A lucky bet expects no balance change on cancel; a normal one expects the
                // current Bet amount back.
                CheckBalance(PilotBet.IsLucky ? 0 : Bet, balanceBefore, res.Balances, "CancelBet", res.IsExpired);
                RocketUtils.RemoveBot(PlayerIndex);
                // Clearing PilotBet after removing the bot makes the seat betless before it goes
                // to Ready.
                PilotBet = null;
                Stats.AddStat("CancelBetSuccess");
                PlayerLogInfo("CANCEL BET SUCCESS", "green");
                if (res.Balances.Count > 0 && !res.IsExpired)
                {
                    Model.EventManager.Invoke("OnUpdateBalance", res.Balances);
                }

                Parent.Change("Ready");
            }, err =>
            {
                PlayerLogError($"CANCEL BET ERROR: {err}", "red");
                if (err is GameTcpException<PPilotStatus> ex)
                {
                    Stats.AddStat("CancelBetError" + ex.Status);
                    switch (ex.Status)
                    {
                        case PPilotStatus.InsufficientBalance:
                            Model.Set(Field("Error"), Translation.Text.Get("app.error.balance"));
                            Parent.Change("Error");
                            return;
                        // Already cancelled or played: the round state decides where to go.
                        case PPilotStatus.AlreadyCanceled:
                        case PPilotStatus.AlreadyPlayed:
                            Parent.Change(ReturnState());
                            return;
                    }
                }

                // Reached by non-server errors and by unhandled statuses, which then get both the
                // status stat and this one.
                Stats.AddStat("CancelBetErrorUnknown" + err.Message);
                Parent.Change(ReturnState());
            });
        }

        /// <summary>
        /// Bet phase: "Bet" only when this seat has an accepted bet, else "Ready"; Play phase gives
        /// "Play"; any other phase gives "Lose".
        /// </summary>
        protected override string ReturnState()
        {
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                    if (TryFindPlayerBet(out var bet) && bet.Status == PPilotBetStatus.Accept)
                    {
                        return "Bet";
                    }

                    return "Ready";
                case PEventGameState.Play:
                    return "Play";
            }

            return "Lose";
        }
    }

    /// <summary>
    /// Shows the error, then leaves on a key release, on a bet found for the round, or through
    /// GoBack.
    /// </summary>
    public class SError : AStatePlayerBaseRocket
    {
        public override string StateName => "Error";

        public SError(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddExit(Exit);
            // GoBack is registered through AddOne with 2f and returns through ReturnState.
            AddOne(GoBack, 2f);
            Bind("OnPlayerBetRefresh", OnPlayerBetRefresh);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Ready;
            Model.Set(Field("ErrorVisible"), true);
        }

        public void OnPlayerBetRefresh()
        {
            // Any non-cancelled bet of this seat in the current round sends it to Play, whatever
            // the phase.
            if (TryFindPlayerBet(out var bet))
            {
                Stats.AddStat("BetIncorrectlyHandleStateError");
                PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in ERROR state: {bet}");
                Parent.Change("Play");
            }
        }

        public void Exit()
        {
            Model.Set(Field("ErrorVisible"), false);
        }

        public void GoBack()
        {
            Parent.Change(ReturnState());
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Any key release closes the error; during the Bet phase the key is kept in
            // "TransparentKey" before going to Ready.
            if (!value)
            {
                if (State.GameState == PEventGameState.Bet)
                {
                    Model.Set(Field("TransparentKey"), key);
                    Parent.Change("Ready");
                }
                else
                {
                    Parent.Change("Wait");
                }
            }
        }
    }

    /// <summary>
    /// End of a round for this seat; it logs a lose action and waits for the next phase.
    /// </summary>
    public class SLose : AStatePlayerBaseRocket
    {
        public override string StateName => "Lose";

        public SLose(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
        }

        public virtual void EnterThis()
        {
            Status = EPilotPlayerStateType.Lose;
            PlayerLogInfo("LOSE");
            // A lose action is logged only when there is no bet or it won nothing; the logged bet
            // uses the current Bet value.
            if (PilotBet == null || PilotBet.Win <= 0)
            {
                Model.EventManager.Invoke("OnLogAction", PlayerIndex, BetStatus.Lose, State.Id,
                    new PPilotBet {Bet = (ulong) Bet}, 0.5f);
            }
        }

        /// <summary>
        /// Bet phase goes to Ready; Play and Win both go to Wait.
        /// </summary>
        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }

        protected override void SetPlayState()
        {
            Parent.Change("Wait");
        }

        protected override void SetLoseState()
        {
            Parent.Change("Wait");
        }
    }

    /// <summary>
    /// Entry state that makes sure stats exist and polls the round state until info has been
    /// applied.
    /// </summary>
    public class SPInit : AStatePlayerBaseRocket
    {
        public override string StateName => "Init";

        public SPInit(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            AddOne(SetStatus, 0.05f);
            // OnStateChecker is registered through AddLoop with 1f and 0.1f and reads the model
            // key directly.
            AddLoop(OnStateChecker, 1f, 0.1f);
            AddExit(Exit);
        }

        private void EnterThis()
        {
            // Stores the existing stats or a new GameStats, so Stats is set from here on.
            Stats = Model.Get(Field("GameStats"), new GameStats());
        }

        private void SetStatus()
        {
            Status = EPilotPlayerStateType.Empty;
        }

        public void OnStateChecker()
        {
            var state = Model.Get<PPilotState>("State");
            if (state == null)
            {
                return;
            }

            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetState();
                    break;
                case PEventGameState.Play:
                    SetPlayState();
                    break;
                case PEventGameState.Win:
                    SetLoseState();
                    break;
            }
        }

        protected override void SetBetState()
        {
            // Every transition out of Init waits for "InfoApplied"; until then the polling loop
            // keeps retrying.
            if (Model.GetBool("InfoApplied"))
            {
                Parent.Change("Ready");
            }
        }

        protected override void SetPlayState()
        {
            if (Model.GetBool("InfoApplied"))
            {
                Parent.Change("Wait");
            }
        }

        protected override void SetLoseState()
        {
            if (Model.GetBool("InfoApplied"))
            {
                Parent.Change("Wait");
            }
        }

        /// <summary>
        /// On leaving Init, an inactive seat gets the default bet; otherwise the last index is
        /// restored if it is below BetArray.Length. For example, length 4 and last index 5 gives 0.
        /// </summary>
        private void Exit()
        {
            if (BetDegradationBlock)
            {
                SetDefaultBet();
            }
            else
            {
                BetIndex = BetIndexLast < BetArray.Length ? BetIndexLast : 0;
            }
        }
    }
}
