/*
 * Maps the running operating system to ESystemType, checking Windows, Linux and macOS in that
 * order; any other system gives Undefined, and N200 is never returned here.
 */
using System;

namespace SolreTec.Common.SystemSrc
{
    public enum ESystemType
    {
        Undefined,
        N200,
        Win,
        Lin,
        Mac,
    }

    public static class SystemUtils
    {
        public static ESystemType GetSystemType()
        {
            if (OperatingSystem.IsWindows()) return ESystemType.Win;
            if (OperatingSystem.IsLinux()) return ESystemType.Lin;
            if (OperatingSystem.IsMacOS()) return ESystemType.Mac;
            return ESystemType.Undefined;
        }
    }
}
