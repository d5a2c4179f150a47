/*
 * Per-player "Play" state while the player's bet is riding. On entry it publishes the bet amount
 * and immediately leaves if the round is already back in betting or has ended. Every 0.2 s it
 * checks the server bets: an accepted bet keeps the player here, a bet with a win goes to "Take",
 * and anything else goes to "Wait". A DoubleButton release goes to "TakeWait" to request a take.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using SolreTec;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame.FsmPlayer
{
    public class SPlay : AStatePlayerBaseRocket
    {
        public override string StateName => "Play";

        public SPlay(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            AddLoop(CheckBets, 0.2f);

            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Play;
            // With no local bet, "PlayBet" is set to 0.
            Model.Set(Field("PlayBet"), (long) (PilotBet?.Bet ?? 0ul));

            // Bet goes to "Ready" through `SetBetState`. Win goes to "Lose" through
            // `SetLoseState`. Any other phase keeps the player here.
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                    SetBetState();
                    return;
                case PEventGameState.Win:
                    SetLoseState();
                    break;
            }
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Only a DoubleButton release reacts here, with no debounce.
            if (!value && key == ECustomInputCode.DoubleButton)
            {
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                Parent.Change("TakeWait");
            }
        }

        void CheckBets()
        {
            if (TryFindPlayerBet(out PPilotBet bet))
            {
                // An accepted bet is the normal case while the round runs.
                if (bet.Status == PPilotBetStatus.Accept) return;
                if (bet.Win > 0)
                {
                    Stats.AddStat("BetIncorrectlyHandleStatePlay");
                    PlayerLogInfo($"FOUND INCORRECTLY HANDLE BET in Play state: {bet}");
                    Parent.Change("Take");
                    return;
                }
            }

            // This is reached when no bet is found, and also when a found bet is not Accept and
            // has no win.
            PlayerLogError($"BET NOT FOUND in Play state, local bet: {PilotBet}");
            Parent.Change("Wait");
        }

        protected override void SetLoseState()
        {
            Parent.Change("Lose");
        }

        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }
    }
}
