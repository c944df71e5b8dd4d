/*
 * Reads and changes the current player's gameplay modifiers through a console command.
 * ExecuteAsync chooses one of three paths from the options given. With no modifier name it prints
 * every modifier. With a name it prints that modifier's state, and with a name plus set it first
 * stores the new value and then prints it. The name is lowercased once in ExecuteAsync, so
 * SetModifierState and PrintModifierState only need lowercase case labels. All three paths read
 * the modifiers through the injected player data model, so the print after a set shows the value
 * just stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[UsedImplicitly]
public class GameplayModifierCommand : ConsoleCommandBase
{
	/// <summary>
	/// Zenject fills this after construction, and every method reads the player's modifiers through
	/// it, so it must be bound before the command runs.
	/// </summary>
	[Inject]
	private readonly PlayerDataModel _playerDataModel;

	/// <summary>
	/// This autocomplete list is also printed as the supported names by both unknown-name errors.
	/// Some accepted aliases, such as "nofail" and the plural song names, are not in it.
	/// </summary>
	private OptionalArgument<string> _modifierName = new OptionalArgument<string>(
		optionName: "modifierName",
		optionDescription: "Which modifier to change",
		defaultValue: "",
		autocompleteValues: new[] { 
			"batteryEnergy",
			"instaFail", 
			"noObstacles", 
			"noBombs", 
			"fastNotes", 
			"strictAngles", 
			"disappearingArrows", 
			"fasterSong", 
			"slowerSong",
			"noArrows",
			"ghostNotes",
			"noFailOn0Energy",
			"superFastSong",
			"proMode",
			"zenMode",
			"smallCubes"
		}
	);

	/// <summary>
	/// Only whether this option was given decides if a set happens. Its false default is never
	/// written, because ExecuteAsync checks hasValue before reading it.
	/// </summary>
	private OptionalArgument<bool> _set = new OptionalArgument<bool>(
		optionName: "set",
		optionDescription: "Set the given modifier to a given value",
		defaultValue: false,
		autocompleteValues: new[] { "true", "false" }
	);

	public override string commandName => "settings.playerdata.gameplaymodifier";
	public override string description => "Sets a gameplay modifier for the current player.";

	/// <summary>
	/// Completes synchronously through Task.FromResult; the result is false only when a set is
	/// attempted with an unknown name.
	/// </summary>
	protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
	{
		if (_modifierName.hasValue)
		{
			// Lowercasing lets "NoBombs" and "nobombs" reach the same case in both switches.
			string modifierName = _modifierName.GetValueOrDefault().ToLower();
			if (_set.hasValue)
			{
				bool state = _set.GetValueOrDefault();
				bool success = SetModifierState(modifierName, state, messages);
				// Returning here skips the print, so an unknown name gives only the single error
				// added by SetModifierState.
				if (!success) return Task.FromResult(false);
			}
			PrintModifierState(modifierName, messages);
		}
		else
		{
			// With no name given, the set option is ignored and the full listing is printed
			// instead.
			messages.Add(GetGameplayModifierString().ToConsoleMessage(LogType.Log));
		}

		return Task.FromResult(true);
	}

	private bool SetModifierState(string modifierName, bool state, List<ConsoleMessage> messages)
	{
		// GameplayModifiers is replaced rather than mutated: each case builds a copy with one
		// field changed, and only SetGameplayModifiers at the end stores it back.
		GameplayModifiers playerModifiers = _playerDataModel.playerData.gameplayModifiers;
		switch (modifierName)
		{
			// Battery and Bar are the only energy types this command writes, so false always
			// selects Bar.
			case "batteryenergy":
				playerModifiers = playerModifiers.CopyWith(
					energyType: state ? GameplayModifiers.EnergyType.Battery : GameplayModifiers.EnergyType.Bar);
				break;
			case "instafail":
				playerModifiers = playerModifiers.CopyWith(
					instaFail: state);
				break;
			// False maps to All, so turning this off re-enables every obstacle type rather than
			// restoring an earlier setting.
			case "noobstacles":
				playerModifiers = playerModifiers.CopyWith(
					enabledObstacleType: state ? GameplayModifiers.EnabledObstacleType.NoObstacles : GameplayModifiers.EnabledObstacleType.All);
				break;
			case "nobombs":
				playerModifiers = playerModifiers.CopyWith(
					noBombs: state);
				break;
			case "fastnotes":
				playerModifiers = playerModifiers.CopyWith(
					fastNotes: state);
				break;
			case "strictangles":
				playerModifiers = playerModifiers.CopyWith(
					strictAngles: state);
				break;
			case "disappearingarrows":
				playerModifiers = playerModifiers.CopyWith(
					disappearingArrows: state);
				break;
			// The three song speed modifiers share the one songSpeed field, so they exclude each
			// other. After "fasterSong true", "superFastSong true" replaces Faster with SuperFast,
			// and "slowerSong false" then resets it to Normal whichever speed was stored.
			case "fastersong":
			case "fastersongs":
				playerModifiers = playerModifiers.CopyWith(
					songSpeed: state ? GameplayModifiers.SongSpeed.Faster : GameplayModifiers.SongSpeed.Normal);
				break;
			case "slowersong":
			case "slowersongs":
				playerModifiers = playerModifiers.CopyWith(
					songSpeed: state ? GameplayModifiers.SongSpeed.Slower : GameplayModifiers.SongSpeed.Normal);
				break;
			case "noarrows":
				playerModifiers = playerModifiers.CopyWith(
					noArrows: state);
				break;
			case "ghostnotes":
				playerModifiers = playerModifiers.CopyWith(
					ghostNotes: state);
				break;
			case "nofail":
			case "nofailon0energy":
				playerModifiers = playerModifiers.CopyWith(
					noFailOn0Energy: state);
				break;
			case "superfastsong":
			case "superfastsongs":
				playerModifiers = playerModifiers.CopyWith(
			songSpeed: state ? GameplayModifiers.SongSpeed.SuperFast : GameplayModifiers.SongSpeed.Normal);
		break;
			case "promode":
				playerModifiers = playerModifiers.CopyWith(
					proMode: state);
				break;
			case "zenmode":
				playerModifiers = playerModifiers.CopyWith(
					zenMode: state);
				break;
			case "smallcubes":
				playerModifiers = playerModifiers.CopyWith(
					smallCubes: state);
				break;
			// Returns before SetGameplayModifiers, so an unknown name leaves the stored modifiers
			// unchanged.
			default:
				messages.Add(("Can't set an unknown modifier \"" + modifierName + "\"\nSupported modifiers: " + string.Join(", ", _modifierName.autocompleteValues)).ToConsoleMessage(LogType.Error));
				return false;
		}

		// Only reached after a matched case, so each call changes exactly one modifier field
		// before it is stored.
		_playerDataModel.playerData.SetGameplayModifiers(playerModifiers);
		return true;
	}

	/// <summary>
	/// Accepts more names than SetModifierState does. "energytype", "barenergy",
	/// "enabledobstacletype" and "songspeed" can be read but not set, because each case prints the
	/// underlying field rather than the option that sets it.
	/// </summary>
	private void PrintModifierState(string modifierName, List<ConsoleMessage> messages)
	{
		GameplayModifiers playerModifiers = _playerDataModel.playerData.gameplayModifiers;
		switch (modifierName)
		{
            case "energytype":
            case "barenergy":
            case "batteryenergy":
                // Prints the energy type itself (Battery or Bar) rather than true or false,
                // whichever of the three names was used.
                messages.Add($"energyType currently set as {playerModifiers.energyType}".ToConsoleMessage(LogType.Log));
                break;
            case "instafail":
                messages.Add($"instaFail currently set as {playerModifiers.instaFail}".ToConsoleMessage(LogType.Log));
                break;
            case "enabledobstacletype":
			case "noobstacles":
				messages.Add($"enabledObstacleType type currently set as {playerModifiers.enabledObstacleType}".ToConsoleMessage(LogType.Log));
				break;
			case "nobombs":
				messages.Add($"noBombs currently set as {playerModifiers.noBombs}".ToConsoleMessage(LogType.Log));
				break;
			case "fastnotes":
				messages.Add($"fastNotes currently set as {playerModifiers.fastNotes}".ToConsoleMessage(LogType.Log));
				break;
			case "strictangles":
				messages.Add($"strictAngles currently set as {playerModifiers.strictAngles}".ToConsoleMessage(LogType.Log));
				break;
			case "disappearingarrows":
				messages.Add($"disappearingArrows currently set as {playerModifiers.disappearingArrows}".ToConsoleMessage(LogType.Log));
				break;
			// Every song speed name prints the same field, so asking for "slowerSong" shows Faster
			// when that is the stored speed.
			case "songspeed":
			case "fastersong":
			case "fastersongs":
			case "slowersong":
			case "slowersongs":
			case "superfastsong":
			case "superfastsongs":
				messages.Add($"songSpeed currently set as {playerModifiers.songSpeed}".ToConsoleMessage(LogType.Log));
				break;
			case "noarrows":
				messages.Add($"noArrows currently set as {playerModifiers.noArrows}".ToConsoleMessage(LogType.Log));
				break;
			case "ghostnotes":
				messages.Add($"ghostNotes currently set as {playerModifiers.ghostNotes}".ToConsoleMessage(LogType.Log));
				break;
			case "nofail":
			case "nofailon0energy":
				messages.Add($"noFailOn0Energy currently set as {playerModifiers.noFailOn0Energy}".ToConsoleMessage(LogType.Log));
				break;
			case "promode":
				messages.Add($"proMode currently set as {playerModifiers.proMode}".ToConsoleMessage(LogType.Log));
				break;
			case "zenmode":
				messages.Add($"zenMode currently set as {playerModifiers.zenMode}".ToConsoleMessage(LogType.Log));
				break;
			case "smallcubes":
				messages.Add($"smallCubes currently set as {playerModifiers.smallCubes}".ToConsoleMessage(LogType.Log));
				break;
			// Only adds an error message; this path stores nothing, so the player data stays as it
			// was.
			default:
				messages.Add(("Can't get info on unknown modifier \"" + modifierName + "\"\nSupported modifiers: " + string.Join(", ", _modifierName.autocompleteValues)).ToConsoleMessage(LogType.Error));
				break;
		}
	}

	/// <summary>
	/// Builds one "name: value" line per modifier field in a fixed order, ending with a newline,
	/// for the no-argument path of ExecuteAsync.
	/// </summary>
	private string GetGameplayModifierString()
	{
		GameplayModifiers playerModifiers = _playerDataModel.playerData.gameplayModifiers;
		return 
			 $"Current state of all modifiers:\n" +
			 $"energyType: {playerModifiers.energyType}\n" +
			 $"instaFail: {playerModifiers.instaFail}\n" +
			 $"enabledObstacleType: {playerModifiers.enabledObstacleType}\n" +
			 $"noBombs: {playerModifiers.noBombs}\n" +
			 $"fastNotes: {playerModifiers.fastNotes}\n" +
			 $"strictAngles: {playerModifiers.strictAngles}\n" +
			 $"disappearingArrows: {playerModifiers.disappearingArrows}\n" +
			 $"songSpeed: {playerModifiers.songSpeed}\n" +
			 $"noArrows: {playerModifiers.noArrows}\n" +
			 $"ghostNotes: {playerModifiers.ghostNotes}\n" +
			 $"noFailOn0Energy: {playerModifiers.noFailOn0Energy}\n" +
			 $"proMode: {playerModifiers.proMode}\n" +
			 $"zenMode: {playerModifiers.zenMode}\n" +
			 $"smallCubes: {playerModifiers.smallCubes}" +
			 $"\n";
	}
}
