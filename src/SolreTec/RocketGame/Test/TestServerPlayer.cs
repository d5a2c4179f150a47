/*
 * Simulates one player seat on a device client with a finite state machine whose states all share
 * one TestRocketPlayerCfg record. Init builds that record and the FSM and starts it in
 * WaitNextRound; UpdateThis then ticks the FSM. Game events passed to EventHandle are matched to
 * this seat by place, and for global jackpots also by token. Matching events are counted into
 * Data.Statistic, and a restart event fires the FSM's Restart trigger.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Tools;
using SolreTec.RocketGame.Test.Db;
using SolreTec.RocketGame.Test.TestFsmPlayer;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace SolreTec.RocketGame.Test
{
    public class TestServerPlayer
    {
        /// <summary>
        /// Null until Init runs, which is why UpdateThis uses a null-conditional call.
        /// </summary>
        private FSM _fsm;
        public TestRocketPlayerCfg Data;
        
        public void Init(TestRocketGameClient client, int place)
        {
            // The same record goes to every state, so the states and EventHandle update one shared
            // Statistic.
            TestRocketPlayerCfg data = new TestRocketPlayerCfg()
            {
                PlayerIndex = place,
                Client = client
            };

            Data = data;

            _fsm = new FSM();
            _fsm.Add(new SRocketTestBet(data));
            _fsm.Add(new SRocketTestBetAwait(data));
            _fsm.Add(new SRocketTestCancelBetAwait(data));
            _fsm.Add(new SRocketTestPlay(data));
            _fsm.Add(new SRocketTestReady(data));
            _fsm.Add(new SRocketTestTakeAwait(data));
            _fsm.Add(new SRocketTestWaitNextRound(data));
            
            _fsm.Start("WaitNextRound");
        }

        public void EventHandle(PGameEvent ev)
        {
            if (ev.Balance != null && ev.Balance.Place == Data.PlayerIndex)
            {
                // A positive amount counts as cash-in. Zero or a negative amount counts as
                // cash-out with its absolute value, so -250 adds 1 to BalanceEventCashOut and 250
                // to its sum.
                if (ev.Balance.Amount > 0)
                {
                    Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.BalanceEventCashIn, 1);
                    Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.BalanceEventCashInSum, ev.Balance.Amount);
                }
                else
                {
                    Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.BalanceEventCashOut, 1);
                    Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.BalanceEventCashOutSum, Math.Abs(ev.Balance.Amount));
                }
            }
            
            if (ev.Jackpot != null && ev.Jackpot.Place == Data.PlayerIndex)
            {
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.JackpotEvent, 1);
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.JackpotEventSum, ev.Jackpot.Amount);
                FileLogger.Event($"[AccountId={Data.Client.AccountId}][Token={MaskToken(Data.Client.TokenString)}][Player={Data.PlayerIndex}] JACKPOT event: {ev}");
            }
            
            if (ev.FinalBonus != null && ev.FinalBonus.Place == Data.PlayerIndex)
            {
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.FinalBonusEvent, 1);
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.FinalBonusEventSum, ev.FinalBonus.Amount);
            }
            
            // Global jackpots must match the client's token string, compared case-insensitively,
            // as well as the seat index.
            if (ev.GlobalJackpot != null && string.Equals(ev.GlobalJackpot.Token.ToKeyString(), Data.Client.TokenString, StringComparison.CurrentCultureIgnoreCase) && ev.GlobalJackpot.Place == Data.PlayerIndex)
            {
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.GlobalJackpotEvent, 1);
                Data.Statistic.AddStat(TestFsmPlayer.EPlayerStatsType.GlobalJackpotEventSum, ev.GlobalJackpot.Amount);
                FileLogger.Event($"[AccountId={Data.Client.AccountId}][Token={MaskToken(Data.Client.TokenString)}][Player={Data.PlayerIndex}] GLOBAL JACKPOT event: {ev}");
            }

            // Restart applies regardless of place, so every seat that receives the event resets
            // its FSM.
            if (ev.Restart != null)
            {
                _fsm.Invoke("Restart");
            }
        }

        public void UpdateThis(float time)
        {
            _fsm?.DoUpdate(time);
        }

        /// <summary>
        /// Keeps the first six characters and appends ***, so "abcdef12" becomes "abcdef***".
        /// Tokens of six characters or fewer, null or empty, show only ***.
        /// </summary>
        private static string MaskToken(string token)
        {
            if (string.IsNullOrEmpty(token) || token.Length <= 6)
            {
                return "***";
            }

            return token.Substring(0, 6) + "***";
        }
    }
}
