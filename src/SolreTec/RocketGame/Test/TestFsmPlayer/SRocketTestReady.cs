/*
 * Waits in the betting phase and may decide to bet. Entry clears the retry counters and the
 * previous bet, then with a BetRate percent chance schedules a move to BetWait after a random
 * delay. Refreshes send the player to WaitNextRound once the round has started or ended.
 */
using org.ElvoMex.Core.Path;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestReady: SRocketTestBase
    {
        private CPath _path;
        public override string StateName => "Ready";

        protected override EPlayerState PlayerStateType => EPlayerState.StateReady;

        public SRocketTestReady(TestRocketPlayerCfg cfg): base(cfg)
        {
            AddEnter(Enter);
            AddLoop(UpdatePath, 0.1f);
        }

        public void Enter()
        {
            // Retry counters track one sequence of attempts, so each round starts them from zero.
            PlayerData.Statistic.ResetStat(EPlayerStatsType.RetryTake);
            PlayerData.Statistic.ResetStat(EPlayerStatsType.RetryCancel);
            PlayerData.Statistic.ResetStat(EPlayerStatsType.RetryPlaceBet);
            
            PlayerData.PlayBet = null;
            
            // Draws integers 0..99. With BetRate 40, rolls 0..39 give a 40% chance to bet.
            // Otherwise no path is made, and the player just waits for the round to move on.
            if (Random.Range(0, 100) < TestCfg.Settings.BetRate)
            {
                _path = new CPath()
                    .Wait(Random.Range(0f, TestCfg.Settings.MaxWaitBet))
                    .Action(PlaceBet);
            }
        }
        
        public void UpdatePath()
        {
            _path?.DoUpdate(0.1f);
        }
        
        
        
        void PlaceBet()
        {
            // Betting is allowed only in the Bet phase. In any other phase this call changes
            // nothing.
            if (State.GameState == PEventGameState.Bet)
            {
                _path = null;
                Parent.Change("BetWait");
            }
        }

        protected override void RefreshState(PPilotState state)
        {
            base.RefreshState(state);

            switch (state.GameState)
            {
                case PEventGameState.Play:
                case PEventGameState.Bonus:
                case PEventGameState.Lose:
                    // Clearing the path stops a scheduled bet from firing after the phase has
                    // passed.
                    _path = null;
                    Parent.Change("WaitNextRound");
                    break;
            }
        }
    }
}
