using System.Text.RegularExpressions;

namespace org.ElvoMex.Tools.Runtime.Scripts.Utils
{
    public static class StringUtils
    {
        // Strips rich-text tags such as <mspace=…>.
        public static string RemoveTags(this string s)
        {
            return Regex.Replace(s, "<[^>]*>", "");
        }
    }
}
