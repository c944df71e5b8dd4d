using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// The developer console's terminal. Typed lines are split on ";" into commands that run one at a time,
/// in order: the next command starts only after the previous command's task has finished, while the
/// frame loop keeps running. Every message a command returns is displayed.
/// </summary>
public class TerminalController : IInitializable
{
    [Inject]
    private readonly DiContainer _container;

    [Inject]
    private readonly ICoroutineStarter _coroutineStarter;

    private readonly Dictionary<string, ConsoleCommandBase> _commands = new Dictionary<string, ConsoleCommandBase>(StringComparer.OrdinalIgnoreCase);
    private readonly CommandRootNode _commandRootNode = new CommandRootNode();

    /// <summary>
    /// Commands waiting to run. It is locked on every access, as commands may queue input from any thread.
    /// </summary>
    private readonly LinkedList<string> _commandQueue = new LinkedList<string>();
    private bool _isExecutingCommand;

    /// <summary>
    /// True when no command is running and none is queued.
    /// </summary>
    public bool isIdle
    {
        get
        {
            lock (_commandQueue)
            {
                return !_isExecutingCommand && _commandQueue.Count == 0;
            }
        }
    }

    /// <summary>
    /// Creates every concrete command through the container, so their injected fields are filled, and
    /// registers them in name order.
    /// </summary>
    public void Initialize()
    {
        List<ConsoleCommandBase> commands = typeof(ConsoleCommandBase).Assembly.GetTypes()
            .Where(type => typeof(ConsoleCommandBase).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
            .Select(type => (ConsoleCommandBase)_container.Instantiate(type))
            .ToList();
        commands.Sort();

        foreach (ConsoleCommandBase command in commands)
        {
            command.Initialize();
            _commands.Add(command.commandName, command);
            _commandRootNode.IntegrateCommand(command);
        }

        _coroutineStarter.StartCoroutine(ProcessCommandQueue());
    }

    [CanBeNull]
    public ConsoleCommandBase GetCommand(string commandName)
    {
        return _commands.TryGetValue(commandName, out ConsoleCommandBase command) ? command : null;
    }

    public IReadOnlyDictionary<string, ConsoleCommandBase> GetCommands()
    {
        return _commands;
    }

    public void DisplayMessage(ConsoleMessage message)
    {
        switch (message.type)
        {
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                Debug.LogError(message.message);
                break;
            case LogType.Warning:
                Debug.LogWarning(message.message);
                break;
            default:
                Debug.Log(message.message);
                break;
        }
    }

    /// <summary>
    /// Queues a typed line behind everything already queued.
    /// </summary>
    public void QueueNewInput(string input)
    {
        lock (_commandQueue)
        {
            foreach (string command in SplitCommands(input))
            {
                _commandQueue.AddLast(command);
            }
        }
    }

    /// <summary>
    /// Queues a line ahead of everything already queued, its commands keeping their order.
    /// </summary>
    public void QueueNewInputFirst(string input)
    {
        lock (_commandQueue)
        {
            foreach (string command in SplitCommands(input).Reverse())
            {
                _commandQueue.AddFirst(command);
            }
        }
    }

    public void ClearCommandQueue()
    {
        lock (_commandQueue)
        {
            _commandQueue.Clear();
        }
    }

    /// <summary>
    /// Completes the last command of a typed line: its name, the name of an argument being typed after
    /// "-", or the value being typed after an argument name.
    /// </summary>
    public AutocompleteResult Autocomplete(string input)
    {
        string command = input.Split(';').Last().TrimStart();
        string[] tokens = command.Split(' ');
        string[] matches;
        string written = tokens[tokens.Length - 1];
        if (tokens.Length == 1)
        {
            matches = _commandRootNode.FindAutocompleteNodes(written, false).Select(node => node.text).ToArray();
        }
        else
        {
            CommandNode commandNode = _commandRootNode.FindAutocompleteNodes(tokens[0], true).FirstOrDefault();
            string previous = tokens[tokens.Length - 2];
            if (commandNode == null)
            {
                matches = Array.Empty<string>();
            }
            else if (written.StartsWith("-"))
            {
                written = written.Substring(1);
                matches = commandNode.FindAutocompleteArgumentNames(written);
            }
            else
            {
                matches = previous.StartsWith("-")
                    ? commandNode.FindAutocompleteArgumentValues(previous.Substring(1).ToLower(), written)
                    : Array.Empty<string>();
            }
        }

        return new AutocompleteResult { userWrittenCount = written.Length, matches = matches, isValid = matches.Length > 0 };
    }

    private static IEnumerable<string> SplitCommands(string input)
    {
        return input.Split(';').Select(command => command.Trim()).Where(command => command.Length > 0);
    }

    private IEnumerator ProcessCommandQueue()
    {
        while (true)
        {
            string commandLine;
            lock (_commandQueue)
            {
                commandLine = _commandQueue.First?.Value;
                if (commandLine != null)
                {
                    _commandQueue.RemoveFirst();
                    _isExecutingCommand = true;
                }
            }

            if (commandLine == null)
            {
                yield return null;
                continue;
            }

            var messages = new List<ConsoleMessage>();
            Task<bool> task = ExecuteCommand(commandLine, messages);
            if (!task.IsCompleted)
            {
                yield return new WaitUntil(() => task.IsCompleted);
            }

            foreach (ConsoleMessage message in messages.ToArray())
            {
                DisplayMessage(message);
            }

            if (task.IsFaulted)
            {
                DisplayMessage($"Command '{commandLine}' failed: {task.Exception.GetBaseException().Message}".ToConsoleMessage(LogType.Error));
            }

            lock (_commandQueue)
            {
                _isExecutingCommand = false;
            }
        }
    }

    private Task<bool> ExecuteCommand(string commandLine, List<ConsoleMessage> messages)
    {
        DisplayMessage(("> " + commandLine).ToConsoleMessage());
        string[] tokens = commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        ConsoleCommandBase command = GetCommand(tokens[0]);
        if (command == null)
        {
            messages.Add($"Unknown command '{tokens[0]}'. Type 'help' to list the commands.".ToConsoleMessage(LogType.Error));
            return Task.FromResult(false);
        }

        try
        {
            return command.ExecuteAsync(tokens.Skip(1).ToArray(), messages);
        }
        catch (Exception exception)
        {
            return Task.FromException<bool>(exception);
        }
    }
}
