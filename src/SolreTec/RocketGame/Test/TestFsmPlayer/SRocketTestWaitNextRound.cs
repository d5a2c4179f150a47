/*
 * Idles between rounds until the server opens betting, then moves to Ready. During Play, the
 * server may show an accepted bet for this place. In that case the state sets FastTake, counts the
 * case and jumps to Play so the bet is taken at once.
 */
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestWaitNextRound: SRocketTestBase
    {
        public override string StateName => "WaitNextRound";
        
        protected override EPlayerState PlayerStateType => EPlayerState.StateWaitNextRound;

        public SRocketTestWaitNextRound(TestRocketPlayerCfg cfg): base(cfg)
        {
            AddEnter(Enter);
        }

        protected void Enter()
        {
        }

        protected override void RefreshState(PPilotState state)
        {
            base.RefreshState(state);
            
            if (ServerBet != null && State.GameState == PEventGameState.Play && ServerBet.Status == PPilotBetStatus.Accept)
            {
                PlayerData.FastTake = true;
                PlayerData.Statistic.AddStat(EPlayerStatsType.UnhandledBetInWaitState);
                
                Parent.Change("Play");
                return;
            }

            // This check comes after the accepted-bet case, so a live bet takes priority.
            if (state.GameState ==PEventGameState.Bet)
            {
                Parent.Change("Ready");
            }
        }
    }
}
