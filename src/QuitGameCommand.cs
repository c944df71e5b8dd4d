/*
 * Console command "game.quit": it empties the terminal's pending command queue, asks Unity to
 * quit, and reports success straight away with a completed task.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

[UsedImplicitly]
public class QuitGameCommand : ConsoleCommandBase
{
	[Inject] private TerminalController _terminal;
    public override string commandName => "game.quit";

    public override string description => "Quits the game";
    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
		Debug.Log("Quit game command called, no other commands will get called");
		// Runs before Application.Quit so that no queued command is left to run once the quit
		// request has been made.
		_terminal.ClearCommandQueue();
        Application.Quit();
        return Task.FromResult(true);
    }
}
