/*
 * Holds the player in the flight phase until a randomly delayed take, then hands over to the Take
 * state. Each refresh checks the server's bet for this place, and a missing bet or a finished
 * round sends the player to WaitNextRound. A server win that the balance does not show, in the
 * same state the bet was placed in, is logged as a fake win.
 */
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core.Path;
using SolreTec.RocketGame.Test.Db;
using UnityEngine;

namespace SolreTec.RocketGame.Test.TestFsmPlayer
{
    public class SRocketTestPlay: SRocketTestBase
    {
        private CPath _path;
        public override string StateName => "Play";

        protected override EPlayerState PlayerStateType => EPlayerState.StatePlay;

        public SRocketTestPlay(TestRocketPlayerCfg cfg) : base(cfg)
        {
            AddEnter(Enter);
            AddExit(Exit);

            AddLoop(UpdatePath, 0.1f);
        }

        void Enter()
        {
            // Float Random.Range includes both ends, so the delay runs from 0 to MaxWaitTake
            // seconds. FastTake forces it to 0 once and is then cleared, so later entries use the
            // random delay again.
            var secondsDelay = Random.Range(0f, TestCfg.Settings.MaxWaitTake);
            if (PlayerData.FastTake)
            {
                PlayerData.FastTake = false;
                secondsDelay = 0f;
            }
            _path = new CPath()
                .Wait(secondsDelay)
                .Action(Take);
        }

        void Exit()
        {
            // Dropping the path on exit stops a pending Take from firing after the state has
            // changed.
            _path = null;
        }

        public void UpdatePath()
        {
            _path?.DoUpdate(0.1f);
        }

        void Take()
        {
            _path = null;
            Parent.Change("Take");
        }
        
        protected override void RefreshState(PPilotState state)
        {
            base.RefreshState(state);

            if (ServerBet == null)
            {
                Parent.Change("WaitNextRound");
                return;
            }
            
            // Example: BalanceAfterBet is 9000, the server bet says Win, Balance is still 9000 and
            // the state id is unchanged since the bet. The win was not paid, so the case is
            // counted and logged.
            if (ServerBet.Status == PPilotBetStatus.Win && Balance <= PlayerData.BalanceAfterBet && State.UniqueId == PlayerData.LastBetStateId)
            {
                PlayerData.Statistic.AddStat(EPlayerStatsType.TakeFakeWin);

                LogError("FAKE WIN DETECTED", true);
            }

            switch (state.GameState)
            {
                // A round end seen here means no take was sent, and both end states count as Lose.
                case PEventGameState.Win:
                case PEventGameState.Lose:
                    PlayerData.Statistic.AddStat(EPlayerStatsType.Lose);
                    Parent.Change("WaitNextRound");
                    break;
            }
        }
    }
}
