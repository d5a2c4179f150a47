/*
 * Phase hooks fire only when GameState actually changes, while ApplyState sees every update.
 */
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame.UI.State
{
    // A view of the round: every state update goes to ApplyState, a new phase to SetBetStatus/SetPlayStatus/SetLoseStatus.
    public abstract class ARocketStateBehaviour : Binder
    {
        /// <summary>
        /// Starts at the default value of PEventGameState, so a first state equal to that default
        /// fires no hook.
        /// </summary>
        private PEventGameState _lastGameState;

        protected PPilotState StateCurrent { get; private set; }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PPilotState>("OnStateChanged", OnStateChanged);
        }

        protected virtual void ApplyState(PPilotState state)
        {
        }

        protected abstract void SetBetStatus();

        protected abstract void SetPlayStatus();

        protected abstract void SetLoseStatus();

        private void OnStateChanged(PPilotState state)
        {
            // StateCurrent and ApplyState run before the change check, so subclasses see every
            // update, including repeated phases.
            StateCurrent = state;
            ApplyState(state);
            // An Unspecified state does not overwrite _lastGameState. So the sequence Bet,
            // Unspecified, Bet calls SetBetStatus only once.
            if (state.GameState == _lastGameState || state.GameState == PEventGameState.PePgsUnspecified)
            {
                return;
            }

            _lastGameState = state.GameState;
            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetStatus();
                    break;
                case PEventGameState.Play:
                    SetPlayStatus();
                    break;
                // A Win state maps to SetLoseStatus. Any other state updates _lastGameState
                // without calling a hook.
                case PEventGameState.Win:
                    SetLoseStatus();
                    break;
            }
        }
    }
}
