using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BGLib.DotnetExtension;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Screen = UnityEngine.Screen;

/// <summary>
/// Instructions on how to add new console commands
/// Creating and adding new console commands is easy.
/// - Create new class and inherit from ConsoleCommandBase (use NonLazy or Lazy based on when you would like command to be constructed)
/// - Override commandName and description properties
/// - Add any arguments as public or private readonly fields
/// - Implement logic in Execute command
/// - That's it! Once compiled, these steps are enough to be able to invoke command from the terminal.
/// </summary>
public abstract class ConsoleCommandBase : IComparable<ConsoleCommandBase>
{
    [Inject]
    protected TerminalController _console;
    private string _argumentsText;
    private string _fullDescriptionText;

    [NotNull] public abstract string commandName { get; }
    [NotNull] public abstract string description { get; }

    private ArgumentBase[] _arguments;
    private string[] _unknownArguments;

    [NotNull]
    public ArgumentBase[] arguments => _arguments;

    [CanBeNull]
    protected string[] unknownArguments => _unknownArguments;

    public virtual bool AllowsUnknownArguments => false;

    /// <summary>
    /// Arguments are collected by reflection here, so argument fields must already be assigned by
    /// field initializers before Initialize runs.
    /// </summary>
    public virtual void Initialize()
    {
        _arguments = GetArguments();
        GenerateDescriptions();
    }

    /// <summary>
    /// Generates descriptions using arguments present on this instance of command
    /// </summary>
    private void GenerateDescriptions()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("List of arguments:");
        for (int argumentIndex = 0; argumentIndex < _arguments.Length; argumentIndex++)
        {
            ArgumentBase argument = _arguments[argumentIndex];
            string optionalText = argument.isOptional ? "Optional" : "Required";
            builder.AppendLine($"-{argument.name} [{optionalText}] \ttype: {argument.valueType.ToString().Split('.').Last()}, description: {argument.description}, order: {argumentIndex}\n");
        }

        _argumentsText = builder.ToString();
        _fullDescriptionText = description + "\n" + _argumentsText;
    }

    /// <summary>
    /// Returns full description
    /// </summary>
    public string GetFullDescription()
    {
        return _fullDescriptionText;
    }

    /// <summary>
    /// Every field assignable to ArgumentBase is included, including base-class fields. The array
    /// order sets the positional order shown as "order" in the description.
    /// </summary>
    private ArgumentBase[] GetArguments()
    {
        List<ArgumentBase> arguments = new List<ArgumentBase>();
        var argumentFields = GetAllArgumentFields(GetType());
        foreach (var argumentField in argumentFields)
        {
            if (typeof(ArgumentBase).IsAssignableFrom(argumentField.FieldType))
            {
                var argument = argumentField.GetValue(this) as ArgumentBase;
                arguments.Add(argument);
            }
        }

        return arguments.ToArray();
    }

    /// <summary>
    /// Note that Type.GetFields doesn't allow us to easily get arguments from base class, this function does it in more straight-forward way
    /// This will come in handy when abstracting console commands into categories with shared arguments
    /// </summary>
    private FieldInfo[] GetAllArgumentFields(Type type)
    {
        BindingFlags accessLevel = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        List<FieldInfo> arguments = new List<FieldInfo>();
        // Walks up the type chain so fields declared in base classes are found too. GetFields
        // alone does not return private fields of base classes, and DeclaredOnly keeps inherited
        // fields from being collected once more at each level.
        while (type != null)
        {
            FieldInfo[] argumentFields = type.GetFields(accessLevel);
            arguments.AddRange(argumentFields);
            type = type.BaseType;
        }

        return arguments.ToArray();
    }

    [NotNull]
    public string GetArgumentsText() => _argumentsText;

    /// <summary>
    /// A command node for the autocomplete tree, holding this command's name and its arguments by
    /// lowercase name.
    /// </summary>
    [NotNull]
    public CommandNode ConvertToCommandNode()
    {
        var node = new CommandNode { text = commandName };
        foreach (ArgumentBase argument in _arguments)
        {
            string argumentName = argument.name.ToLower();
            node.arguments.Add(argumentName);
            node.argumentsMap[argumentName] = argument;
        }

        return node;
    }

    /// <summary>
    /// Should contain logic for executing the command, command must return true if succeeded and false if error occured
    /// </summary>
    [PublicAPI]
    public Task<bool> ExecuteAsync(string[] args, List<ConsoleMessage> messages)
    {
        // Arguments are parsed into the shared argument instances, so one command instance cannot
        // run two parses at the same time.
        if (!AreArgumentsValid(args, messages))
        {
            // terminate early if command is missing any parameters
            return Task.FromResult(false);
        }

        return ExecuteAsync(messages);
    }

    protected abstract Task<bool> ExecuteAsync(List<ConsoleMessage> messages);

    private bool AreArgumentsValid(string[] args, List<ConsoleMessage> messages)
    {
        // Clears values from the previous invocation first. Otherwise an omitted optional argument
        // would keep its old value.
        Reset();

        // Named arguments are consumed first and their slots in args are blanked. Positional
        // matching then sees only what is left.
        List<ArgumentBase> matchedArguments = ParseMatchedArguments(args, messages);
        // if arguments is null, it means we've encountered a problem and failed to parse, so we return (warnings were sent in messages)
        if (matchedArguments == null)
        {
            return false;
        }

        // When unknown arguments are allowed, the last parameter limits positional matching to
        // required arguments.
        if (!ParseUnmatchedArguments(args, matchedArguments, messages, AllowsUnknownArguments))
        {
            return false;
        }

        if (AllowsUnknownArguments)
        {
            // Whatever is still non-empty after both passes is treated as unknown arguments and
            // passed to the command.
            _unknownArguments = args.Where(x => x != string.Empty).ToArray();
        }

        // get any arguments that are not optional and we didn't match
        var missingArguments = _arguments.Where(arg => !arg.isOptional && !matchedArguments.Contains(arg));
        if (missingArguments.Any())
        {
            GetInvalidArgumentMessage(missingArguments, messages);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Assigns each leftover token, in order, to the next argument not yet matched. For example,
    /// "cmd a b" with arguments x and y sets x=a and y=b.
    /// </summary>
    private bool ParseUnmatchedArguments(string[] args, List<ArgumentBase> matchedArguments, List<ConsoleMessage> messages, bool parseOnlyRequired = false)
    {
        var orderedArgumentIndex = 0;

        for (var parsedArgumentsIndex = 0; parsedArgumentsIndex < args.Length; parsedArgumentsIndex++)
        {
            // Empty strings mark tokens already consumed by the named pass.
            if (args[parsedArgumentsIndex] == string.Empty)
            {
                continue;
            }

            // match unmatched arguments by order
            while (_arguments.IsValidIndex(orderedArgumentIndex)
                   && matchedArguments.Contains(_arguments[orderedArgumentIndex]))
            {
                orderedArgumentIndex++;
            }

            // target argument doesn't exist
            if (!_arguments.IsValidIndex(orderedArgumentIndex))
            {
                break;
            }

            // In required-only mode an optional slot is passed over, and the same token is tried
            // on the next slot.
            if (parseOnlyRequired && _arguments[orderedArgumentIndex].isOptional)
            {
                orderedArgumentIndex++;
                parsedArgumentsIndex--;
                continue;
            }

            // The argument counts as matched only once it parses. A failed parse tolerated by
            // AllowsUnknownArguments leaves it open for the next token, else it is reported missing.
            if (_arguments[orderedArgumentIndex].TryParseWithValue(args[parsedArgumentsIndex], out string outError))
            {
                matchedArguments.Add(_arguments[orderedArgumentIndex]);
                // Clearing the token keeps it out of the unknown arguments list.
                args[parsedArgumentsIndex] = string.Empty;
            }
            else
            {
                if (AllowsUnknownArguments)
                {
                    continue;
                }

                _console.DisplayMessage(new ConsoleMessage(outError, LogType.Error));
                messages.Add(new ConsoleMessage($"Could not parse {_arguments[orderedArgumentIndex].name} with value {args[parsedArgumentsIndex]} for type {_arguments[orderedArgumentIndex].valueType}", LogType.Error));
                return false;
            }
        }

        return true;
    }

    private List<ArgumentBase> ParseMatchedArguments(string[] args, List<ConsoleMessage> messages)
    {
        List<ArgumentBase> matchedArguments = new List<ArgumentBase>();

        // go through all arguments and match names
        // once we find a match, we parse next argument value as string and remove it from our list
        for (var parsedArgumentsIndex = 0; parsedArgumentsIndex < args.Length; parsedArgumentsIndex++)
        {
            // Only tokens starting with "-" are names, so the bare-name comparison below can match
            // only when the argument name itself starts with "-".
            if (!args[parsedArgumentsIndex].StartsWith("-"))
            {
                continue;
            }

            // find argument that has matching name
            bool hasMatched = false;
            foreach (ArgumentBase definedArgumentSpec in _arguments)
            {
                // Arguments are defined by name, the user may type them with or without the leading "-"
                if (string.Equals(args[parsedArgumentsIndex], definedArgumentSpec.name, StringComparison.InvariantCultureIgnoreCase)
                    || string.Equals(args[parsedArgumentsIndex], "-" + definedArgumentSpec.name, StringComparison.InvariantCultureIgnoreCase))
                {
                    hasMatched = true;
                    args[parsedArgumentsIndex] = string.Empty;
                    // The index moves to the candidate value token. Every path that keeps the
                    // index must step back or break.
                    parsedArgumentsIndex++;

                    // Boolean values could be logically omitted from a command as follows,
                    // action => -my-bool
                    // where we imply my-bool => true just by defining it in command
                    if (definedArgumentSpec.valueType == typeof(bool) && (!args.IsValidIndex(parsedArgumentsIndex) || args[parsedArgumentsIndex].StartsWith("-")))
                    {
                        matchedArguments.Add(definedArgumentSpec);
                        if (!definedArgumentSpec.TryParseWithValue("true", out string outError))
                        {
                            _console.DisplayMessage(new ConsoleMessage(outError, LogType.Error));
                            messages.Add(new ConsoleMessage($"Could not parse {definedArgumentSpec.name} with value \"true\" for type bool", LogType.Error));
                            return null;
                        }

                        // Steps back so the outer loop's increment lands on the following "-"
                        // token instead of skipping it.
                        parsedArgumentsIndex--;
                        break;
                    }

                    if (!args.IsValidIndex(parsedArgumentsIndex))
                    {
                        messages.Add(new ConsoleMessage($"Missing value for -{definedArgumentSpec.name}.", LogType.Error));
                        return null;
                    }

                    // otherwise we parse argument normally
                    matchedArguments.Add(definedArgumentSpec);
                    if (!definedArgumentSpec.TryParseWithValue(args[parsedArgumentsIndex], out string parseOutError))
                    {
                        _console.DisplayMessage(new ConsoleMessage(parseOutError, LogType.Error));
                        messages.Add(new ConsoleMessage($"Could not parse {definedArgumentSpec.name} with value {args[parsedArgumentsIndex]} for type {definedArgumentSpec.valueType}", LogType.Error));
                        return null;
                    }

                    // The value token is consumed. The outer loop's increment then moves past it.
                    args[parsedArgumentsIndex] = string.Empty;
                    break;
                }
            }

            // An unmatched "-" token is kept in args and later collected as an unknown argument
            // when that is allowed.
            if (!hasMatched && !AllowsUnknownArguments)
            {
                messages.Add(new ConsoleMessage($"Unknown argument {args[parsedArgumentsIndex]}.", LogType.Error));
                messages.Add(GetFullDescription().ToConsoleMessage());
                return null;
            }
        }

        return matchedArguments;
    }

    protected virtual void Reset()
    {
        foreach (ArgumentBase definedArgumentSpec in _arguments)
        {
            definedArgumentSpec.Reset();
        }
    }

    protected void GetInvalidArgumentMessage(IEnumerable<ArgumentBase> missingArguments, List<ConsoleMessage> messages)
    {
        string warning = "Invalid arguments. The following arguments are missing:";
        foreach (ArgumentBase arg in missingArguments)
        {
            warning += $"\n\t-{arg.name}:\t{arg.description}";
        }

        messages.Add(new ConsoleMessage(warning, LogType.Warning));
    }

    /// <summary>
    /// Ordinal comparison gives a culture-independent ordering of command names.
    /// </summary>
    public int CompareTo(ConsoleCommandBase other)
    {
        return string.Compare(commandName, other.commandName, StringComparison.Ordinal);
    }
}
