/*
 * Console command "game.restart" shows a restarting notice and asks the menu transitions helper to
 * restart, passing a callback. It returns a task that finishes only after the callback's
 * five-second delay, then adds "Game restarted".
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitly]
public class RestartGameCommand : ConsoleCommandBase
{
	[Inject]
	private readonly MenuTransitionsHelper _menuTransitionsHelper;

	[Inject]
	private readonly TerminalController _terminalController;
	public override string commandName => "game.restart";

	public override string description => "Restarts the game, forcing all settings to get reapplied.";

	/// <summary>
	/// Two participants, the Task.Run thread and the restart callback. Each SignalAndWait returns
	/// only once both have signaled.
	/// </summary>
	private readonly Barrier _barrier = new Barrier(2);

	protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
	{
		_terminalController.DisplayMessage("Restarting game...".ToConsoleMessage());
		_menuTransitionsHelper.RestartGame(GameRestarted);
		return Task.Run(() =>
		{
			_barrier.SignalAndWait();
			messages.Add("Game restarted".ToConsoleMessage());
			return true;
		});
	}

	private async void GameRestarted(Zenject.DiContainer container)
	{
		await Task.Delay(5000);
		_barrier.SignalAndWait();
	}
}
