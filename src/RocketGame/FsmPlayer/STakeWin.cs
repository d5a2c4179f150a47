/*
 * Per-player "Take" state shown after a successful take. It marks the player as a winner and goes
 * to "Ready" as soon as the round is in the Bet phase, either right on entry or later through
 * `SetBetState`.
 */
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;

namespace RocketGame.FsmPlayer
{
    public class STakeWin : AStatePlayerBaseRocket
    {
        public override string StateName => "Take";

        public STakeWin(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Win;
            if (State.GameState == ZalmeNo.Internal.Proto.Stellar.PEventGameState.Bet)
            {
                SetBetState();
            }
        }

        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }
    }
}
