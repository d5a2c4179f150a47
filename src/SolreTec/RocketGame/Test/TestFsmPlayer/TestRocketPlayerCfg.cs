/*
 * Mutable per-player data shared by every state of one simulated player and written across those
 * states. It holds the stake, the accepted bet, the balance and state id at bet time, and the
 * FastTake flag.
 */
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Utils.Log;
using SolreTec.RocketGame.Client.Controllers.Server;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine.UI;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class TestRocketPlayerCfg
    {
        public TestRocketGameClient Client { get; set; }
        public PPilotBet PlayBet;

        /// <summary>
        /// Only the first entry is sent as the stake, which defaults to 1000.
        /// </summary>
        public uint[] Bets = new uint[]{1000};

        /// <summary>
        /// Used as the bet place and as the suffix of this player's Model keys.
        /// </summary>
        public int PlayerIndex { get; set; }

        public PlayerStats Statistic = new PlayerStats();

        public ulong BalanceAfterBet;

        public ulong LastBetStateId;

        public bool FastTake;

        public bool IsConnected;
        public EPlayerState State;
    }

}
