using UnityEngine;

public static class TerminalExtensionMethods
{
    /// <summary>
    /// Wraps a string as a console message, of Log type by default.
    /// </summary>
    public static ConsoleMessage ToConsoleMessage(this string message, LogType type = LogType.Log)
    {
        return new ConsoleMessage(message, type);
    }
}
