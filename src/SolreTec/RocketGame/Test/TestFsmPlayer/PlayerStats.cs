/*
 * Keeps one long counter per EPlayerStatsType value, and the constructor adds every enum value at
 * zero, so AddStat and ResetStat can index any type without a missing-key error.
 */
using System;
using System.Collections.Generic;
using SolreTec.GameStats;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class PlayerStats
    {
        public Dictionary<EPlayerStatsType, long> Stats = new Dictionary<EPlayerStatsType, long>();

        public PlayerStats()
        {
            foreach (EPlayerStatsType type in Enum.GetValues(typeof(EPlayerStatsType)))
            {
                Stats.Add(type, 0);
            }
        }

        public void AddStat(EPlayerStatsType type, long addCount = 1)
        {
            Stats[type] += addCount;
        }

        public void ResetStat(EPlayerStatsType type)
        {
            Stats[type] = 0;
        }
    }
}
