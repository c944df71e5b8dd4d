/*
 * Console command that prints either a summary of every registered command or the full description
 * of one. ExecuteAsync picks the mode from whether the optional command argument was given.
 * Lookups go through the console's registry, and all output is added to the messages list rather
 * than displayed directly.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

[UsedImplicitlyAttribute]
public class HelpConsoleCommand : ConsoleCommandBase
{
    private readonly OptionalArgument<string> _commandName = new OptionalArgument<string>("command", "if specified, will print full description of the command passed", string.Empty);
    public override string commandName => "help";
    public override string description => "Prints a list of commands, or full description of a specified command.";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        if (!_commandName.hasValue)
        {
            GetListOfCommands(messages);
            return Task.FromResult(true);
        }
        return Task.FromResult(GetCommandUsage(_commandName.value, messages));
    }

    /// <summary>
    /// The command fails when the console has no command by that name; otherwise the command's full
    /// description is added as one log message.
    /// </summary>
    private bool GetCommandUsage(string commandName, List<ConsoleMessage> messages)
    {
        ConsoleCommandBase command = _console.GetCommand(commandName);
        if (command == null)
        {
            messages.Add($"Command {commandName} not found.".ToConsoleMessage(UnityEngine.LogType.Error));
            return false;
        }

        string description = command.GetFullDescription();
        messages.Add(description.ToConsoleMessage(UnityEngine.LogType.Log));
        return true;
    }

    private void GetListOfCommands(List<ConsoleMessage> messages)
    {
        messages.Add(ListCommands(_console.GetCommands()).ToConsoleMessage(UnityEngine.LogType.Log));
    }

    private static string ListCommands(IReadOnlyDictionary<string, ConsoleCommandBase> commands)
    {
        // Capacity assumes about 80 characters per command, e.g. 5 commands reserve 400
        // characters; the builder grows if more is needed.
        var stringBuilder = new StringBuilder(80 * commands.Count);
        stringBuilder.AppendLine("The following commands are available:");
        // Each entry is deconstructed into its registry key, which is printed as the name, and the
        // command, whose short description goes on a further-indented line.
        foreach (var (key, command) in commands)
        {
            stringBuilder.AppendLine($"\t- {key}");
            stringBuilder.AppendLine($"\t\t- {command.description}");
        }

        return stringBuilder.ToString();
    }
}
