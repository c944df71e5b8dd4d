/*
 * Immutable pairing of console text with a Unity log type, defaulting to Log; ToString returns
 * only the text.
 */
using UnityEngine;

public readonly struct ConsoleMessage
{
    public readonly string message;
    public readonly LogType type;
    public ConsoleMessage(string message, LogType type = LogType.Log)
    {
        this.message = message;
        this.type = type;
    }

    public override string ToString()
    {
        return message;
    }
}
