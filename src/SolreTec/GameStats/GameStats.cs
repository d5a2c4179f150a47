/*
 * Accumulates named counters and, for each timed stat, the last action with its start time;
 * PlayerMain stores a fresh instance in the model for each place.
 */
using System;
using System.Collections.Generic;

namespace SolreTec.GameStats
{
    public class GameStats
    {
        public Dictionary<string, long> Stats { get; } = new Dictionary<string, long>();
        public Dictionary<string, TimedAction> TimedStats { get; } = new Dictionary<string, TimedAction>();

        public virtual void AddStat(string stat, long value = 1, bool resetOldValue = false)
        {
            // A missing key leaves old at 0, so AddStat("Bet", 5) twice gives 10; resetOldValue
            // stores value as it is.
            Stats.TryGetValue(stat, out var old);
            Stats[stat] = resetOldValue ? value : old + value;
        }

        public virtual void AddTimedAction(string stat, string action, long value = 0, bool resetOldValue = false, bool isNotResetTimer = false)
        {
            // The start time carries over only when requested and an entry already exists;
            // otherwise it is the current UTC time.
            var keepTime = isNotResetTimer && TimedStats.ContainsKey(stat);
            TimedStats[stat] = new TimedAction
            {
                NameAction = action,
                TimeStart = keepTime ? TimedStats[stat].TimeStart : DateTime.UtcNow,
            };
        }
    }

    public class TimedAction
    {
        public string NameAction;
        public DateTime TimeStart;
    }
}
