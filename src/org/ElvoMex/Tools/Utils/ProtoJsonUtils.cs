/*
 * Renders any protobuf message as indented JSON through one shared formatter built from the
 * default settings.
 */
using Google.Protobuf;

namespace org.ElvoMex.Tools.Utils
{
    public static class ProtoJsonUtils
    {
        private static readonly JsonFormatter Formatter = new(JsonFormatter.Settings.Default.WithIndentation());

        public static string ToStringAsFormattedJson(this IMessage message)
        {
            return Formatter.Format(message);
        }
    }
}
