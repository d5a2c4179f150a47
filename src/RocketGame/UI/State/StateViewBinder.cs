/*
 * Builds localized phase text for the bet, play and lose phases and hands it, with the game state,
 * to SetTextStatus. The base SetTextStatus does nothing; subclasses show the text.
 */
using org.ElvoMex.Core.Translation;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame.UI.State
{
    public class StateViewBinder : ARocketStateBehaviour
    {
        /// <summary>
        /// Remaining time in whole seconds, for example 12500 ms gives 12.
        /// </summary>
        protected long StatusTime => (StateCurrent.EndTime - StateCurrent.CurrentTime) / 1000;
        
        protected override void SetPlayStatus()
        {
            SetTextStatus(Text.Get("app.game.phase_play", new TextFormatTime("")), StateCurrent.GameState);
        }

        protected override void SetBetStatus()
        {
            // The "00:ss" countdown is shown only when StatusTime is below 1000; otherwise the
            // time part is empty.
            SetTextStatus(StatusTime < 1000? Text.Get("app.game.phase_bet", new TextFormatTime($"00:{StatusTime:D2}")) : Text.Get("app.game.phase_bet", new TextFormatTime("")), StateCurrent.GameState);
        }
        
        protected override void SetLoseStatus()
        {
            SetTextStatus(Text.Get("app.game.phase_win", new TextFormatTime($"00:{StatusTime:D2}")), StateCurrent.GameState);
        }

        protected virtual void SetTextStatus(string text, PEventGameState status) { }
    }
}
