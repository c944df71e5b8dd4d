using System;
using System.Collections.Generic;

/// <summary>
/// Named console variables of one value type. The game registers each cvar with its value; the cvar
/// commands list, read and change them by name.
/// </summary>
public static class Cvar<T> where T : IConvertible
{
    private static readonly Dictionary<string, T> Values = new Dictionary<string, T>();

    public static IEnumerable<string> List => Values.Keys;

    public static void Register(string name, T value)
    {
        Values[name] = value;
    }

    public static bool TryGetValue(string name, out T value)
    {
        return Values.TryGetValue(name, out value);
    }

    public static bool TrySetValue(string name, T value)
    {
        if (!Values.ContainsKey(name))
        {
            return false;
        }

        Values[name] = value;
        return true;
    }
}
