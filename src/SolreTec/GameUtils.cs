/*
 * String helpers for display: money amounts kept in hundredths, a monospace rich-text wrapper,
 * first-letter capitalisation, and the current language held in a static property.
 */
using System.Globalization;
using org.ElvoMex.Core;

namespace SolreTec
{
    public static class GameUtils
    {
        public static string Language { get; private set; }

        // Money is kept in hundredths; "ValueFormat" is a .NET numeric format for the whole units.
        public static string FormatValue(long value)
        {
            var format = Settings.Model.GetString("ValueFormat");
            // Dividing by 100m keeps the fraction, so 12345 gives 123.45 with the default "0.00";
            // the invariant culture writes a dot as the decimal separator.
            return (value / 100m).ToString(string.IsNullOrEmpty(format) ? "0.00" : format, CultureInfo.InvariantCulture);
        }

        public static string GetFormattedValueString(long value, string currency = null)
        {
            // Without a currency only the number is returned; with one, the number, a space and
            // the currency.
            return string.IsNullOrEmpty(currency) ? FormatValue(value) : $"{FormatValue(value)} {currency}";
        }

        public static string FormatMonospace(string text, int spacing)
        {
            return $"<mspace={spacing}>{text}</mspace>";
        }

        public static void UpdateLang(string lang)
        {
            Language = lang;
        }

        public static string FirstCharToUpper(string s)
        {
            // Null and empty strings come back unchanged; "rocket" becomes "Rocket", using the
            // current culture's upper-case rule.
            return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
        }
    }
}
