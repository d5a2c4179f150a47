/*
 * Bet state, entered after a bet is accepted. It waits for the round to start and may randomly
 * cancel the bet first.
 */
using org.ElvoMex.Core.Path;
using SolreTec.RocketGame.Test.Db;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestBet: SRocketTestBase
    {
        private CPath _path;
        public override string StateName => "Bet";

        protected override EPlayerState PlayerStateType => EPlayerState.StateBet;

        public SRocketTestBet(TestRocketPlayerCfg cfg) : base(cfg)
        {
            AddEnter(Enter);
            AddLoop(UpdatePath, 0.1f);
        }

        void Enter()
        {
            _path = null;
            // Integer Random.Range excludes the upper bound, so it draws 0..99. With CancelRate
            // 30, rolls 0..29 schedule a cancel, a 30% chance. A null path means no cancel this
            // round.
            if (Random.Range(0, 100) < TestCfg.Settings.CancelRate)
            {
                _path = new CPath()
                    .Wait(Random.Range(0f, TestCfg.Settings.MaxWaitCancelBet))
                    .Action(CancelBet);
            }
        }

        public void UpdatePath()
        {
            // The path advances by the same 0.1 step the loop is registered with, so its wait is
            // counted in loop ticks.
            _path?.DoUpdate(0.1f);
        }

        void CancelBet()
        {
            Parent.Change("CancelBetWait");
        }

        protected override void RefreshState(PPilotState state)
        {
            base.RefreshState(state);

            // Play moves on to the take flow. A round that ends while the player is still here
            // skips Play and goes straight to waiting.
            switch (state.GameState)
            {
                case PEventGameState.Play:
                    Parent.Change("Play");
                    break;
                case PEventGameState.Win:
                case PEventGameState.Lose:
                    Parent.Change("WaitNextRound");
                    break;
            }
        }
    }
}
