using System;
using System.Linq;

namespace org.ElvoMex.Tools.Utils
{
    public static class CommandLineArgs
    {
        // True when "-flagName" (or "--flagName") is on the command line.
        public static bool GetFlagBool(string flagName)
        {
            return Environment.GetCommandLineArgs().Any(a => a.StartsWith('-') && a.TrimStart('-') == flagName);
        }
    }
}
