/*
 * Loads a text file under the platform's persistent data path and hands each of its lines to the
 * terminal as a console input. Failing to find or read the file adds an error message and returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BGLib.FileStorage;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Command that can be used with external tools like adb or executed from within game to provide the commands to parse from file
/// </summary>
[UsedImplicitly]
public class ExecuteCommandsFromFileConsoleCommand : ConsoleCommandBase
{
    private readonly RequiredArgument<string> _filePath = new RequiredArgument<string>("path", "path to a commands file");
    public override string commandName => "commands.execfromfile";
    public override string description => "Executes commands defined in a file that are delimited by a newline";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // A relative path like "cmds.txt" is joined onto the persistent data path; Path.Combine
        // returns a rooted second path unchanged.
        string filePath = Path.Combine(FileUtility.GetPlatformPersistentDataPath(true), _filePath.value);
        if (!File.Exists(filePath))
        {
            messages.Add(("Failed to find file at path " + filePath).ToConsoleMessage(LogType.Error));
            return Task.FromResult(false);
        }

        try
        {
            string[] readAllLines = File.ReadAllLines(filePath);
            // Lines are passed last to first, so if each call puts its line at the front, lines A,
            // B, C pushed as C, B, A end up in file order ahead of any input already waiting.
            // Blank lines are passed on as well.
            for (var index = readAllLines.Length - 1; index >= 0; index--)
            {
                var line = readAllLines[index];
                _console.QueueNewInputFirst(line);
            }
        }
        catch (Exception ex)
        {
            messages.Add(ex.Message.ToConsoleMessage(LogType.Error));
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }
}
