/*
 * Reads, writes or lists console variables of one IConvertible type, with bool, int and float
 * variants. Both arguments are optional, so a bare call lists every cvar of the type, a target
 * alone reads that cvar, and a target plus a value sets it. Bare tokens fill the arguments in
 * order, so "myvar 5" sets target to "myvar" and value to 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;

/// <summary>
/// Base class that's used to inherit implementations of cvar console commands for different types
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class CvarCommand<T> : ConsoleCommandBase where T : IConvertible
{
    /// <summary>
    /// Static fields belong to each closed generic type, so each T gets its own command name and
    /// description.
    /// </summary>
    private static readonly string kTypeName = typeof(T).PrettyName();
    private static readonly string kCommandName = "cvar." + kTypeName;
    private static readonly string kDescription = "Get or set a " + kTypeName + " cvar";

    private readonly OptionalArgument<string> _target = new OptionalArgument<string>("target", "Name of the cvar to read or change");
    private readonly OptionalArgument<T> _value = new OptionalArgument<T>("value", "Value of the setting to change");

    public override string commandName => kCommandName;
    public override string description => kDescription;

    public override void Initialize()
    {
        base.Initialize();

        // Replaces the empty autocomplete list the string argument got in its constructor. Runs
        // after base.Initialize because that call collects the argument objects. The list is a
        // copy taken here, so cvars added later are not offered.
        _target.autocompleteValues = Cvar<T>.List.ToArray();
    }

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        bool success = true;

        if (_target.hasValue)
        {
            if (_value.hasValue)
            {
                // Set new cvar
                success = Cvar<T>.TrySetValue(_target, _value);
                if (success)
                {
                    messages.Add($"{_target.value} = {_value.value}".ToConsoleMessage(LogType.Log));
                }
            }
            else
            {
                // Get current cvar with name of 'target'
                success = Cvar<T>.TryGetValue(_target, out var setting);
                if (success)
                {
                    messages.Add($"{_target.value} = {setting}".ToConsoleMessage(LogType.Log));
                }
            }
        }
        else
        {
            // List all available values for this type
            messages.Add(TerminalExtensionMethods.ToConsoleMessage(
                string.Join(Environment.NewLine,
                    new[] { "Available " + kTypeName + " cvars" }.Concat(Cvar<T>.List)), LogType.Log));
        }

        // success only turns false when a get or set fails, so the listing branch never reports an
        // error.
        if (!success)
        {
            messages.Add((_target.value + " is not a valid cvar").ToConsoleMessage(LogType.Error));
        }

        return Task.FromResult(success);
    }
}

[UsedImplicitly]
public class CvarBoolCommand : CvarCommand<bool>
{
}

[UsedImplicitly]
public class CvarIntCommand : CvarCommand<int>
{
}

[UsedImplicitly]
public class CvarFloatCommand : CvarCommand<float>
{
}
