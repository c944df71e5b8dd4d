/*
 * Builds and searches a prefix tree of command names for console autocomplete. Each node's text is
 * a whole string, not a suffix: a command node keeps its full command name, and a branch node
 * (isCommand false) keeps the prefix its children share. IntegrateCommand inserts a command by
 * descending or splitting, and the FindAutocomplete methods walk the tree to pick nodes, argument
 * names or argument values for the typed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;

public class CommandNode
{
    public readonly Dictionary<string, ArgumentBase> argumentsMap = new Dictionary<string, ArgumentBase>();
    public readonly List<string> arguments = new List<string>();
    public readonly List<CommandNode> nodes = new List<CommandNode>();
    public string text = string.Empty;
    public bool isCommand = true;

    public override string ToString()
    {
        return text;
    }

    /// <summary>
    /// A copy of this node's state whose collections are its own.
    /// </summary>
    public CommandNode Duplicate()
    {
        // Only the lists and the map are new; the child nodes and argument objects inside them are
        // shared with the original.
        var copy = new CommandNode { text = text, isCommand = isCommand };
        copy.arguments.AddRange(arguments);
        copy.nodes.AddRange(nodes);
        foreach (var pair in argumentsMap)
        {
            copy.argumentsMap.Add(pair.Key, pair.Value);
        }

        return copy;
    }

    public void IntegrateCommand(ConsoleCommandBase newCommand)
    {
        string newCommandName = newCommand.commandName;
        // An exact match marks the node as a command with the command's arguments, so a name that
        // is registered twice never adds a second node.
        if (text == newCommandName)
        {
            isCommand = true;
            CommandNode commandNode = newCommand.ConvertToCommandNode();
            arguments.Clear();
            arguments.AddRange(commandNode.arguments);
            argumentsMap.Clear();
            foreach (var pair in commandNode.argumentsMap)
            {
                argumentsMap.Add(pair.Key, pair.Value);
            }

            return;
        }

        // Counts the leading characters shared with text, e.g. text "settings.fpscounter.enable"
        // and new name "settings.fpsrecorder.enable" give commonIndex 12, covering "settings.fps".
        int commonIndex = 0;
        for (var i = 0; i < newCommandName.Length; i++)
        {
            if (i >= text.Length || newCommandName[i] != text[i])
            {
                break;
            }

            commonIndex = i + 1;
        }

        if (text.Length == commonIndex)
        {
            if (newCommandName.Length > commonIndex)
            {
                // Children differ in the character right after this node's text, so the prefix
                // plus one more character picks the only child that can share more of the name;
                // with no such child the command becomes a new leaf.
                var commandNameSubstring = newCommandName.Substring(0, commonIndex + 1);
                var similarNode = nodes.FirstOrDefault(node => node.text.StartsWith(commandNameSubstring));
                if (similarNode != null)
                {
                    similarNode.IntegrateCommand(newCommand);
                    return;
                }

                nodes.Add(newCommand.ConvertToCommandNode());
            }
        }
        else
        {
            // The copy keeps this node's command, children and arguments, while this node becomes
            // a branch holding only the common prefix, e.g. "settings.fps" over both full names.
            var dup = Duplicate();
            isCommand = false;
            text = text.Substring(0, commonIndex);
            nodes.Clear();
            argumentsMap.Clear();
            nodes.Add(newCommand.ConvertToCommandNode());
            nodes.Add(dup);
        }
    }

    [NotNull]
    public string[] FindAutocompleteArgumentNames(string inputArgumentName)
    {
        if (!isCommand || string.IsNullOrEmpty(inputArgumentName))
        {
            return Array.Empty<string>();
        }

        inputArgumentName = inputArgumentName.ToLower();
        return arguments.FindAll(arg => arg.StartsWith(inputArgumentName)).ToArray();
    }

    [NotNull]
    public string[] FindAutocompleteArgumentValues(string inputArgumentName, string inputArgumentValue)
    {
        if (!isCommand
            || string.IsNullOrEmpty(inputArgumentName)
            || !argumentsMap.TryGetValue(inputArgumentName, out ArgumentBase argument)
            || !argument.supportsAutocomplete)
        {
            return Array.Empty<string>();
        }

        return inputArgumentValue.IsEmpty()
            ? argument.autocompleteValues
            : Array.FindAll(argument.autocompleteValues,
                autocompleteValue => autocompleteValue.StartsWith(inputArgumentValue,
                    true, System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Finds all nodes that match list of arguments
    /// </summary>
    [NotNull]
    public CommandNode[] FindAutocompleteNodes(string input, bool exact)
    {
        // In non-exact mode this node matches while its text strictly extends the input, e.g.
        // input "settings.f" at node "settings.fps"; exact mode needs equal text.
        if ((!exact && text.StartsWith(input) && input.Length < text.Length)
            || (exact && text == input))
        {
            return new CommandNode[] {this};
        }

        List<CommandNode> similarNodes = nodes.FindAll(node => node.text.StartsWith(input) && node.text.Length > input.Length);
        if (similarNodes.Count > 0)
        {
            return similarNodes.ToArray();
        }

        // A child whose text is a prefix of the input may hold deeper matches; in exact mode this
        // is also how a child whose text equals the input is reached, because the previous step
        // skips equal lengths.
        CommandNode partialChild = nodes.FirstOrDefault(node => input.StartsWith(node.text));
        if (partialChild != null)
        {
            return partialChild.FindAutocompleteNodes(input, exact);
        }

        // if we didn't get a single result in previous steps, let's check if user typed command exactly
        // in this case, we'll return our command node so user can autocomplete with a single press
        // and not break auto-complete chain
        return exact ? Array.Empty<CommandNode>() : new CommandNode[] {this};
    }
}
