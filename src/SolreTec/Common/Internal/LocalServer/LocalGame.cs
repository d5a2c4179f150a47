/*
 * Simulates the pilot crash game and its wallets in process. Update advances time in 200 ms ticks.
 * Each tick moves the round through Bet (6 s), Play (the multiplier grows until a random crash
 * point) and Win (3 s), and pushes the state, the token's bets and its balances to every
 * subscribed token through OnPush. Answer handles one client request at a time, checking bets,
 * cancels and cash-outs against per-token wallets of eight places. The Event overloads credit
 * external events to wallets and broadcast them, and OnRound reports each finished round as a line
 * of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.Common.Internal.LocalServer
{
    public class LocalGame
    {
        /// <summary>
        /// Times are in milliseconds of simulated time. _state.Value is the multiplier in
        /// hundredths, so 100 means 1.00x.
        /// </summary>
        private const int TickMs = 200;
        private const long BetMs = 6000;
        private const long WinMs = 3000;
        private const long TurboMs = 1000;
        private const int Places = 8;
        private const string Currency = "EUR";
        /// <summary>
        /// PlaceBet accepts only these amounts, and the first one is the default bet.
        /// </summary>
        private static readonly uint[] Bets = { 100, 200, 500, 1000, 2000, 5000 };

        private class Bet
        {
            public ByteString Token;
            public PPilotBet Value;
            public long CreatedAt;
            public long WinAt;
        }

        public Action<ByteString, PClientResponse> OnPush;
        public Action<string> OnRound;

        /// <summary>
        /// Starting balance of every place in a new wallet. It comes from GAME_START_BALANCE, or is
        /// 100000 when the variable is missing or not a whole number.
        /// </summary>
        private readonly long _startBalance =
            long.TryParse(Environment.GetEnvironmentVariable("GAME_START_BALANCE"), out var balance) ? balance : 100000;
        /// <summary>
        /// GAME_MESSAGES holds messages separated by '|'; empty entries are dropped.
        /// </summary>
        private readonly string[] _messages = (Environment.GetEnvironmentVariable("GAME_MESSAGES") ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
        /// <summary>
        /// GAME_ROCKET_SKIN is a comma-separated list of integers for the rocket elements. When it
        /// is unset there is no custom skin, and an entry that is not a number makes int.Parse
        /// throw while the field initialises.
        /// </summary>
        private readonly PPilotCustomSkin _skin = Environment.GetEnvironmentVariable("GAME_ROCKET_SKIN") is string skin
            ? new PPilotCustomSkin { RocketElements = { skin.Split(',').Select(int.Parse) } }
            : null;
        private readonly Random _random = new Random();
        /// <summary>
        /// Each token gets one balance per place, indexed directly by place number 1..8, hence
        /// Places + 1 entries.
        /// </summary>
        private readonly Dictionary<ByteString, long[]> _wallets = new Dictionary<ByteString, long[]>();
        /// <summary>
        /// Tokens that sent a Subscribe connection request; only these receive ticks and events.
        /// Entries are only ever added.
        /// </summary>
        private readonly HashSet<ByteString> _subscribed = new HashSet<ByteString>();
        private readonly List<Bet> _bets = new List<Bet>();
        private readonly List<long> _history = new List<long>();
        private readonly PPilotState _state = new PPilotState { TickInterval = TickMs };
        /// <summary>
        /// Simulated clock in Unix milliseconds; it starts at the real time and afterwards moves
        /// only through Tick.
        /// </summary>
        private long _now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// The time left over below one tick, carried between Update calls.
        /// </summary>
        private float _elapsedMs;
        /// <summary>
        /// Crash point in hundredths, drawn at the start of each round.
        /// </summary>
        private ulong _crash;
        private ulong _betId;

        public LocalGame()
        {
            // A round in its Bet phase is ready as soon as the object is constructed.
            StartRound();
        }

        /// <summary>
        /// Echoes the request's ids and handles every section that is set, so one request can carry
        /// several. Every answer ends with all eight place balances of the token.
        /// </summary>
        public PClientResponse Answer(PClientRequest req)
        {
            var res = new PClientResponse
            {
                Token = req.Token,
                Trx = req.Trx,
                PlaceId = req.PlaceId,
                Module = req.Module,
                Status = PStatus.Ok
            };
            // Subscribe adds the token to the push list; other connection types are only
            // acknowledged.
            if (req.Connection != null)
            {
                if (req.Connection.Type == PRequestType.Subscribe)
                {
                    _subscribed.Add(req.Token);
                }

                res.Connection = new PConnection { Type = req.Connection.Type, Modules = { req.Connection.Modules }, Result = PResult.Success };
            }

            if (req.Ping != null)
            {
                res.Ping = new PPing { Time = req.Ping.Time };
            }

            if (req.Pilot != null)
            {
                res.Pilot = Pilot(req.Token, req.Pilot);
            }

            // Fruit slot and double requests get fixed OK replies without touching any wallet.
            if (req.InstantFruitSlot != null)
            {
                res.InstantFruitSlot = new PInstantFruitSlotGameResponse
                {
                    Trx = req.InstantFruitSlot.Trx,
                    Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk,
                    Info = req.InstantFruitSlot.Info == null ? null : new PInstantFruitSlotInfo { StateName = "demo", Language = "en", Bet = Bets[0] }
                };
            }

            if (req.Double != null)
            {
                res.Double = new PDoubleGameResponse { Trx = req.Double.Trx, Status = PDoubleGameStatus.Ok };
            }

            // Balances also creates the token's wallet on first contact.
            res.Balances.Add(Balances(req.Token));
            return res;
        }

        public void Update(float deltaTime)
        {
            // Converts seconds to milliseconds and runs as many ticks as fit. For example, 0.5 s
            // plus 100 ms carried over gives 600 ms, which is three ticks with 0 ms carried.
            _elapsedMs += deltaTime * 1000;
            while (_elapsedMs >= TickMs)
            {
                _elapsedMs -= TickMs;
                Tick();
            }
        }

        /// <summary>
        /// Each subscriber gets its own clone of the event, applied to its own wallet.
        /// </summary>
        public void Event(PGameEvent ev)
        {
            foreach (var token in _subscribed)
            {
                var e = ev.Clone();
                var wallet = Wallet(token);
                if (e.Balance != null)
                {
                    // A balance change cannot take a place below zero: with 300 in the wallet,
                    // -500 is clamped to -300 and leaves 0.
                    e.Balance.Amount = Math.Max(e.Balance.Amount, -wallet[e.Balance.Place]);
                    wallet[e.Balance.Place] += e.Balance.Amount;
                }

                if (e.Jackpot != null)
                {
                    wallet[e.Jackpot.Place] += e.Jackpot.Amount;
                }

                var res = Push(token);
                res.Event = e;
                OnPush?.Invoke(token, res);
            }
        }

        /// <summary>
        /// Every subscriber receives a copy with each entry stamped with its own token and credited
        /// to its own wallet, so every device treats the jackpot places as its own.
        /// </summary>
        public void Event(PPilotEventCommunityJackpot jackpot)
        {
            foreach (var token in _subscribed)
            {
                var e = jackpot.Clone();
                foreach (var place in e.Jackpots)
                {
                    place.Token = token;
                    Wallet(token)[place.Place] += place.Amount;
                }

                var res = Push(token);
                res.Pilot = new PPilotGameResponse { Status = PPilotStatus.Ok, Event = new PPilotEvent { CommunityJackpot = e } };
                OnPush?.Invoke(token, res);
            }
        }

        private void StartRound()
        {
            _bets.Clear();
            _state.Id++;
            // UniqueId takes the simulated time, which has moved on since the previous round
            // started.
            _state.UniqueId = (ulong)_now;
            _state.GameState = PEventGameState.Bet;
            _state.IsTurbo = false;
            _state.Value = 100;
            _state.Tick = 0;
            _state.StartTime = _now;
            _state.EndTime = _now + BetMs;
            _state.CurrentTime = _now;
            // Crash point in hundredths from 97 / (1 - u), with u uniform in [0, 1), clamped
            // between 100 and 5000. u = 0.5 gives 194, i.e. 1.94x. Any u below 0.03 gives less
            // than 100 and is raised to 1.00x.
            _crash = (ulong)Math.Min(5000, Math.Max(100, 97 / (1 - _random.NextDouble())));
        }

        private void Tick()
        {
            _now += TickMs;
            _state.CurrentTime = _now;
            // The Bet phase ends once the clock reaches EndTime. Play has no end time until turbo
            // sets one.
            if (_state.GameState == PEventGameState.Bet && _now >= _state.EndTime)
            {
                _state.GameState = PEventGameState.Play;
                _state.StartTime = _now;
                _state.EndTime = 0;
            }
            else if (_state.GameState == PEventGameState.Play)
            {
                // Seconds elapsed since Play began.
                var t = (_now - _state.StartTime) / 1000.0;
                _state.Tick++;
                // When no bet is still Accept (none were placed, or all were cashed out or
                // cancelled), the round jumps to the crash value and ends one second later. This
                // also happens on the first Play tick of a round with no bets.
                if (!_state.IsTurbo && _bets.All(b => b.Value.Status != PPilotBetStatus.Accept))
                {
                    _state.IsTurbo = true;
                    _state.Value = _crash;
                    _state.EndTime = _now + TurboMs;
                }

                if (!_state.IsTurbo)
                {
                    // The multiplier grows as 100 + 2.5 t² in hundredths, capped at the crash
                    // point: after 4 s it is 140, i.e. 1.40x.
                    _state.Value = Math.Min(_crash, (ulong)(100 + 2.5 * t * t));
                }

                // Turbo rounds crash when their end time is reached; other rounds crash when the
                // multiplier reaches the crash point.
                if (_state.IsTurbo ? _now >= _state.EndTime : _state.Value >= _crash)
                {
                    Crash();
                }
            }
            else if (_state.GameState == PEventGameState.Win && _now >= _state.EndTime)
            {
                StartRound();
            }

            // Every subscriber gets the state after every tick, including a tick that changed the
            // phase.
            foreach (var token in _subscribed)
            {
                OnPush?.Invoke(token, Push(token));
            }
        }

        /// <summary>
        /// Bets still Accept when the round ends become Lose. Their stakes were already taken when
        /// they were placed.
        /// </summary>
        private void Crash()
        {
            _state.GameState = PEventGameState.Win;
            _state.StartTime = _now;
            _state.EndTime = _now + WinMs;
            foreach (var bet in _bets.Where(b => b.Value.Status == PPilotBetStatus.Accept))
            {
                bet.Value.Status = PPilotBetStatus.Lose;
            }

            // The history keeps the 20 most recent crash values, newest first.
            _history.Insert(0, (long)_state.Value);
            if (_history.Count > 20)
            {
                _history.RemoveAt(20);
            }

            // Reports the crash multiplier, the number of bets that were not cancelled and the
            // number that cashed out.
            OnRound?.Invoke($"round {_state.Id}: crash at {_state.Value / 100.0:0.00}x{(_state.IsTurbo ? " (turbo)" : "")}, bets {_bets.Count(b => b.Value.Status != PPilotBetStatus.Cancel)}, " +
                            $"won {_bets.Count(b => b.Value.Status == PPilotBetStatus.Win)}");
        }

        private PClientResponse Push(ByteString token)
        {
            return new PClientResponse
            {
                Token = token,
                Module = PModule.PGamesPilot,
                Pilot = new PPilotGameResponse { Status = PPilotStatus.Ok, State = _state.Clone(), CurrentBets = CurrentBets(token) },
                Balances = { Balances(token) }
            };
        }

        /// <summary>
        /// Sections run in the order Bet, UnBet, Take, so when a request has several, the last
        /// one's status is kept. The state and this token's bets are attached after all of them.
        /// </summary>
        private PPilotGameResponse Pilot(ByteString token, PPilotGameRequest req)
        {
            var res = new PPilotGameResponse { Trx = req.Trx, Status = PPilotStatus.Ok };
            if (req.Info != null)
            {
                res.Info = new PPilotInfo { Bets = { Bets }, DefaultBet = Bets[0], StateName = "demo", Language = "en", Online = (uint)_subscribed.Count,
                    Message = { _messages }, CustomSkin = _skin?.Clone() };
                res.History.Add(_history);
                // Lists the non-cancelled bets of every token as bots, so bets from other devices
                // appear too.
                res.Bots.Add(_bets.Where(b => b.Value.Status != PPilotBetStatus.Cancel).Select(Bot));
            }

            if (req.Ping != null)
            {
                res.Ping = req.Ping.Clone();
            }

            if (req.Bet != null)
            {
                res.Status = PlaceBet(token, req.Bet, res);
            }

            if (req.UnBet != null)
            {
                res.Status = UnBet(token, req.UnBet);
            }

            if (req.Take != null)
            {
                res.Status = Take(token, req.Take, res);
            }

            // A failing status is also given as text, e.g. "InsufficientBalance".
            if (res.Status != PPilotStatus.Ok)
            {
                res.StatusDescription = res.Status.ToString();
            }

            res.State = _state.Clone();
            res.CurrentBets = CurrentBets(token);
            return res;
        }

        /// <summary>
        /// Checks run in this order: phase, place 1..8 and an amount from Bets, one live bet per
        /// token and place, then balance. For example, a 500 bet on place 9 during Bet returns
        /// IncorrectRequest.
        /// </summary>
        private PPilotStatus PlaceBet(ByteString token, PPilotBet bet, PPilotGameResponse res)
        {
            var wallet = Wallet(token);
            if (_state.GameState != PEventGameState.Bet)
            {
                return PPilotStatus.WrongState;
            }

            if (bet.Place < 1 || bet.Place > Places || !Bets.Contains((uint)bet.Bet))
            {
                return PPilotStatus.IncorrectRequest;
            }

            if (_bets.Any(b => b.Token.Equals(token) && b.Value.Place == bet.Place && b.Value.Status != PPilotBetStatus.Cancel))
            {
                return PPilotStatus.MoreOneBet;
            }

            if (wallet[bet.Place] < (long)bet.Bet)
            {
                return PPilotStatus.InsufficientBalance;
            }

            // The stake leaves the wallet at once. A cancel refunds it, and a cash-out adds the
            // win.
            wallet[bet.Place] -= (long)bet.Bet;
            // Bet ids rise across all tokens. StateId ties the bet to the round's UniqueId.
            var placed = new PPilotBet
            {
                Id = ++_betId,
                Place = bet.Place,
                Bet = bet.Bet,
                Status = PPilotBetStatus.Accept,
                Currency = Currency,
                StateId = _state.UniqueId
            };
            _bets.Add(new Bet { Token = token, Value = placed, CreatedAt = _now });
            res.Bet = placed.Clone();
            return PPilotStatus.Ok;
        }

        /// <summary>
        /// The checks go: bet not found, already cancelled, then phase. So a cancelled bet reports
        /// AlreadyCanceled even outside the Bet phase.
        /// </summary>
        private PPilotStatus UnBet(ByteString token, PPilotUnBet unBet)
        {
            var bet = Find(token, unBet.Place, unBet.Id);
            if (bet == null)
            {
                return PPilotStatus.NotFound;
            }

            if (bet.Value.Status == PPilotBetStatus.Cancel)
            {
                return PPilotStatus.AlreadyCanceled;
            }

            if (_state.GameState != PEventGameState.Bet)
            {
                return PPilotStatus.WrongState;
            }

            bet.Value.Status = PPilotBetStatus.Cancel;
            Wallet(token)[bet.Value.Place] += (long)bet.Value.Bet;
            return PPilotStatus.Ok;
        }

        /// <summary>
        /// A cash-out needs the Play phase and a bet that is still Accept.
        /// </summary>
        private PPilotStatus Take(ByteString token, PPilotTake take, PPilotGameResponse res)
        {
            if (_state.GameState != PEventGameState.Play)
            {
                return PPilotStatus.WrongState;
            }

            var bet = Find(token, take.Place, take.Id);
            if (bet == null)
            {
                return PPilotStatus.NotFound;
            }

            if (bet.Value.Status != PPilotBetStatus.Accept)
            {
                return PPilotStatus.WrongBetState;
            }

            bet.Value.Kf = _state.Value;
            // The win is the bet times the multiplier in hundredths, with integer division: 200 at
            // Kf 150 gives 200 * 150 / 100 = 300.
            bet.Value.Win = bet.Value.Bet * bet.Value.Kf / 100;
            bet.Value.Status = PPilotBetStatus.Win;
            bet.WinAt = _now;
            Wallet(token)[bet.Value.Place] += (long)bet.Value.Win;
            res.Bet = bet.Value.Clone();
            return PPilotStatus.Ok;
        }

        /// <summary>
        /// A bet is found only when token, place and id all match, so only the token that placed it
        /// can reach it.
        /// </summary>
        private Bet Find(ByteString token, uint place, ulong id)
        {
            return _bets.FirstOrDefault(b => b.Token.Equals(token) && b.Value.Place == place && b.Value.Id == id);
        }

        /// <summary>
        /// Returns this token's non-cancelled bets as clones, so the reply shares no objects with
        /// the game state.
        /// </summary>
        private PPilotCurrentBets CurrentBets(ByteString token)
        {
            return new PPilotCurrentBets
            {
                Bets = { _bets.Where(b => b.Token.Equals(token) && b.Value.Status != PPilotBetStatus.Cancel).Select(b => b.Value.Clone()) }
            };
        }

        private static PPilotBot Bot(Bet bet)
        {
            return new PPilotBot
            {
                Id = bet.Value.Id,
                Token = bet.Token,
                Place = bet.Value.Place,
                Name = $"Player {bet.Value.Place}",
                Bet = bet.Value.Bet,
                Win = bet.Value.Win,
                Kf = bet.Value.Kf,
                Round = bet.Value.StateId,
                CreatedAt = bet.CreatedAt,
                WinAt = bet.WinAt,
                IsPlayer = true
            };
        }

        private IEnumerable<PBalance> Balances(ByteString token)
        {
            var wallet = Wallet(token);
            // One entry for each place 1..8, read from the token's wallet.
            return Enumerable.Range(1, Places).Select(place => new PBalance { Place = (uint)place, Value = (ulong)wallet[place], Currency = Currency });
        }

        /// <summary>
        /// Creates a wallet on the first use of a token, with every place set to the start balance.
        /// </summary>
        private long[] Wallet(ByteString token)
        {
            if (!_wallets.TryGetValue(token, out var wallet))
            {
                wallet = Enumerable.Repeat(_startBalance, Places + 1).ToArray();
                _wallets[token] = wallet;
            }

            return wallet;
        }
    }
}
