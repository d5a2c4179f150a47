/*
 * Passes every stat and timed action to a callback, such as TestBotPlayer's LogAction, before
 * storing it in the base GameStats.
 */
using System;
using SolreTec.GameStats;

namespace SolreTec.RocketGame.Test.TestRealPlayers
{
    public class TestGameStats : GameStats.GameStats
    {
        private Action<string, long> _addCallback;
        
        public TestGameStats(Action<string, long> addCallback) 
        {
            _addCallback = addCallback;
        }

        public override void AddStat(string stat, long value, bool resetOldValue = false)
        {
            _addCallback?.Invoke(stat, value);
            base.AddStat(stat, value, resetOldValue);
        }

        public override void AddTimedAction(string stat, string action, long value = 0, bool resetOldValue = false, bool isNotResetTimer = false)
        {
            // A timed action is reported under its stat and action joined by an underscore, so
            // stat A with action B gives A_B.
            _addCallback?.Invoke(stat + "_" + action, value);
            base.AddTimedAction(stat, action, value, resetOldValue, isNotResetTimer);
        }
    }
}
