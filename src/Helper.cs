/*
 * Writes the add-on's log lines through the plugin's logger: Log only at or below the Debug Logs
 * level the user chose, LogAlways whatever that level is.
 */
using BepInEx.Logging;

namespace ZIM;

internal static class Helper
{
    internal static ManualLogSource Logger = null!;

    internal static void Log(string message, ZIMConfig.DebugLogLevel level)
    {
        if (ZIMConfig.DebugConfig.DebugLogs.Value >= level) Logger.LogInfo(message);
    }

    internal static void LogAlways(string message, ZIMConfig.DebugLevel level)
    {
        if (level == ZIMConfig.DebugLevel.Warning) Logger.LogWarning(message);
        else Logger.LogInfo(message);
    }
}
