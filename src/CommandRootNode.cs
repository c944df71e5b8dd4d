/*
 * Keeps one command tree per leading character of a command name, sending inserts and lookups to
 * the CommandNode for that character.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class CommandRootNode
{
    public readonly Dictionary<char, CommandNode> nodes = new Dictionary<char, CommandNode>();

    public void IntegrateCommand(ConsoleCommandBase newCommand)
    {
        // An empty command name has no first character and throws here.
        var leadingChar = newCommand.commandName[0];
        if (nodes.TryGetValue(leadingChar, out CommandNode node))
        {
            node.IntegrateCommand(newCommand);
        }
        else
        {
            nodes.Add(leadingChar, newCommand.ConvertToCommandNode());
        }
    }

    [NotNull]
    public CommandNode[] FindAutocompleteNodes(string input, bool exact)
    {
        if (string.IsNullOrEmpty(input))
        {
            return Array.Empty<CommandNode>();
        }

        // The whole input is lowercased before lookup, so only lowercase keys and node texts can
        // match it.
        input = input.ToLower();

        return nodes.TryGetValue(input[0], out CommandNode node) ? node.FindAutocompleteNodes(input, exact) : Array.Empty<CommandNode>();
    }
}
