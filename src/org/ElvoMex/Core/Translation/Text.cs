/*
 * Turns text keys into display strings, and supplies wrappers whose ToString formats values to
 * fill them.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.Translation
{
    public static class Text
    {
        private static readonly Dictionary<string, string> Texts = new()
        {
            { "app.values.format.kf", "x{0}" },
            { "app.game.phase_bet", "Place your bets {0}" },
            { "app.game.phase_play", "Flight {0}" },
            { "app.game.phase_win", "Round over {0}" },
            { "app.game.grab", "Take {0}" },
            { "app.game.minbet_value", "Min bet {0}" },
            { "app.fruit_slot.bet_count", "Bet {0}" },
            { "app.error.balance", "Insufficient balance" },
        };

        public static string Get(string key, params object[] args)
        {
            // An unknown key comes back as the key itself; a known one goes through string.Format,
            // so a text with {0} and no args throws FormatException.
            return Texts.TryGetValue(key, out var text) ? string.Format(text, args).Trim() : key;
        }
    }

    public class TextFormatValue
    {
        private readonly long _value;

        public TextFormatValue(long value)
        {
            _value = value;
        }

        /// <summary>
        /// The value counts hundredths: 12345 gives "123.45" and 7 gives "0.07".
        /// </summary>
        public override string ToString() => $"{_value / 100}.{_value % 100:D2}";
    }

    public class TextFormatTime
    {
        private readonly string _time;

        public TextFormatTime(string formattedTime)
        {
            _time = formattedTime;
        }

        public override string ToString() => _time;
    }
}
