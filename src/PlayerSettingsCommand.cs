/*
 * Console command that reads, changes and optionally saves the player-specific settings held by
 * the injected PlayerDataModel. ExecuteAsync picks its path from the parsed arguments. With a
 * setting name, it may first write a new value through SetPlayerSetting, then it echoes the
 * current value through PrintCurrentPlayerSettings. With no setting and no apply argument, it
 * echoes every name in the setting argument's autocomplete list, and with apply true it saves
 * afterwards. Both helpers switch on the same setting names, so a name added to one switch and to
 * the autocomplete list must also be added to the other.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[UsedImplicitly]
public class PlayerSettingsCommand : ConsoleCommandBase
{
#pragma warning disable IDE0044 // Add readonly modifier
    /// <summary>
    /// Filled in by Zenject after construction; the null! initializer only quiets the nullable
    /// check, so the command must not run before injection has happened.
    /// </summary>
    [Inject]
    private readonly PlayerDataModel _playerDataModel = null!;
#pragma warning restore IDE0044 // Add readonly modifier

    /// <summary>
    /// ExecuteAsync lists the names in this array when no setting is given, and both error messages
    /// print them as the known settings; the alias noteJumpBeatOffset is accepted by both switches
    /// but is not listed here.
    /// </summary>
    private OptionalArgument<string> _setting = new OptionalArgument<string>("setting", "Name of the setting to read or change", null, new [] {
        "leftHanded",
        "playerHeight",
        "automaticPlayerHeight",
        "sfxVolume",
        "reduceDebris",
        "advancedHud",
        "noTextsAndHuds",
        "saberTrailIntensity",
        "noteJumpDurationTypeSettings",
        "noteJumpFixedDuration",
        "autoRestart",
        "noFailEffects",
        "noteJumpStartBeatOffset",
        "hideNoteSpawnEffect",
        "adaptiveSfx",
        "arcsHapticFeedback",
        "arcsVisible",
        "environmentEffectsFilterDefaultPreset",
        "environmentEffectsFilterExpertPlusPreset",
        "headsetHapticIntensity",
    });
    /// <summary>
    /// Raw text that SetPlayerSetting parses differently for each setting; it is only read when a
    /// setting name is also given.
    /// </summary>
    private OptionalArgument<string> _value = new OptionalArgument<string>("value", "Value of the setting to apply", null, null);
    /// <summary>
    /// ExecuteAsync checks hasValue and value separately, so passing apply with any value, even
    /// false, suppresses the full listing, while only true triggers a save.
    /// </summary>
    private OptionalArgument<bool> _apply = new OptionalArgument<bool>("apply", "Save the settings when set true", false, null);

    public override string commandName => "settings.playerdata.playeroptions";
    public override string description => "Change a given player specific settings";

    /// <summary>
    /// Returns false only when SetPlayerSetting reports an error; a value given without a setting
    /// is ignored and the call still succeeds.
    /// </summary>
    protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        if (_setting.hasValue)
        {
            if (_value.hasValue)
            {
                // The value is written before printing so the echoed line shows the stored result;
                // on a name or enum parse error this returns false before printing or saving.
                var success = SetPlayerSetting(_value.value, messages);
                if (!success)
                    return false;
            }
            // Reads back from playerData after any write, so this line confirms the value as
            // stored rather than repeating the input.
            PrintCurrentPlayerSettings(_setting.value, messages);
        }
        else if (!_apply.hasValue)
        {
            // Example: a bare command with no arguments produces one line per name in the list,
            // twenty lines in all.
            foreach (var value in _setting.autocompleteValues)
            {
                PrintCurrentPlayerSettings(value, messages);
            }
        }

        // Runs whether or not a setting was given, so apply=true alone saves the current in-memory
        // settings without printing any of them.
        if (_apply.value)
        {
            // Awaited before the confirmation message is added, so a save that throws adds no
            // "Saved" line.
            await _playerDataModel.SaveAsync();
            messages.Add("Saved the playerdata settings".ToConsoleMessage(LogType.Log));
        }

        return true;
    }

    /// <summary>
    /// Builds a changed copy of the current settings for the one field named by _setting and hands
    /// it back to playerData only at the end; every return false path skips
    /// SetPlayerSpecificSettings, so the stored settings are not replaced on those errors.
    /// </summary>
    private bool SetPlayerSetting(string value, List<ConsoleMessage> messages)
    {
        var settings = _playerDataModel.playerData.playerSpecificSettings;
        switch (_setting.value)
        {
            case "leftHanded":
                // bool.Parse and float.Parse throw on text they cannot read instead of returning
                // false, so a bad value for a bool or float setting leaves this method by
                // exception rather than through an error message; float.Parse follows the current
                // culture's decimal separator.
                settings = settings.CopyWith(leftHanded: bool.Parse(value));
                break;
            case "playerHeight":
                settings = settings.CopyWith(playerHeight: float.Parse(value));
                break;
            case "automaticPlayerHeight":
                settings = settings.CopyWith(automaticPlayerHeight: bool.Parse(value));
                break;
            case "sfxVolume":
                settings = settings.CopyWith(sfxVolume: float.Parse(value));
                break;
            case "reduceDebris":
                settings = settings.CopyWith(reduceDebris: bool.Parse(value));
                break;
            case "advancedHud":
                settings = settings.CopyWith(advancedHud: bool.Parse(value));
                break;
            case "noTextsAndHuds":
                settings = settings.CopyWith(noTextsAndHuds: bool.Parse(value));
                break;
            case "saberTrailIntensity":
                settings = settings.CopyWith(saberTrailIntensity: float.Parse(value));
                break;
            case "noteJumpDurationTypeSettings":
                // Enum.TryParse matches member names case-sensitively here and also accepts a
                // numeric string, so a number outside the defined members still parses and is
                // stored.
                if (Enum.TryParse(value, out NoteJumpDurationTypeSettings type))
                {
                    settings = settings.CopyWith(noteJumpDurationTypeSettings: type);
                }
                else
                {
                    // The error lists the enum's member names, because Enum.GetValues boxes each
                    // value and string.Join prints each one through its ToString.
                    var values = Enum.GetValues(typeof(NoteJumpDurationTypeSettings));
                    var valuesList = string.Join(", ", values.Cast<object>());
                    messages.Add(($"Failed to parse noteJumpDurationTypeSettings: {value}, known types are: {valuesList}").ToConsoleMessage(LogType.Error));
                    return false;
                }
                break;
            case "noteJumpFixedDuration":
                settings = settings.CopyWith(noteJumpFixedDuration: float.Parse(value));
                break;
            case "autoRestart":
                settings = settings.CopyWith(autoRestart: bool.Parse(value));
                break;
            case "noFailEffects":
                settings = settings.CopyWith(noFailEffects: bool.Parse(value));
                break;
            // Both spellings write the same field, noteJumpStartBeatOffset.
            case "noteJumpBeatOffset":
            case "noteJumpStartBeatOffset":
                settings = settings.CopyWith(noteJumpStartBeatOffset: float.Parse(value));
                break;
            case "hideNoteSpawnEffect":
                settings = settings.CopyWith(hideNoteSpawnEffect: bool.Parse(value));
                break;
            case "adaptiveSfx":
                settings = settings.CopyWith(adaptiveSfx: bool.Parse(value));
                break;
            case "arcsHapticFeedback":
                settings = settings.CopyWith(arcsHapticFeedback: bool.Parse(value));
                break;
            case "arcsVisible":
                // The command-line name arcsVisible maps to the arcVisibilityType argument of
                // CopyWith, and PrintCurrentPlayerSettings reads it back from arcVisibility.
                if (Enum.TryParse(value, out ArcVisibilityType arcVisibilityType))
                {
                    settings = settings.CopyWith(arcVisibilityType: arcVisibilityType);
                }
                else
                {
                    var values = Enum.GetValues(typeof(ArcVisibilityType));
                    var valuesList = string.Join(", ", values.Cast<object>());
                    messages.Add(($"Failed to parse ArcVisibilityType: {value}, known types are: {valuesList}").ToConsoleMessage(LogType.Error));
                    return false;
                }
                break;
            case "environmentEffectsFilterDefaultPreset":
                if (Enum.TryParse(value, out EnvironmentEffectsFilterPreset environmentEffectsFilterDefaultPreset))
                {
                    settings = settings.CopyWith(environmentEffectsFilterDefaultPreset: environmentEffectsFilterDefaultPreset);
                }
                else
                {
                    var values = Enum.GetValues(typeof(EnvironmentEffectsFilterPreset));
                    var valuesList = string.Join(", ", values.Cast<object>());
                    messages.Add(($"Failed to parse EnvironmentEffectsFilterPreset: {value}, known types are: {valuesList}").ToConsoleMessage(LogType.Error));
                    return false;
                }
                break;
            case "environmentEffectsFilterExpertPlusPreset":
                // Uses the same enum type as the default preset but writes its own separate field.
                if (Enum.TryParse(value, out EnvironmentEffectsFilterPreset environmentEffectsFilterExpertPlusPreset))
                {
                    settings = settings.CopyWith(environmentEffectsFilterExpertPlusPreset: environmentEffectsFilterExpertPlusPreset);
                }
                else
                {
                    var values = Enum.GetValues(typeof(EnvironmentEffectsFilterPreset));
                    var valuesList = string.Join(", ", values.Cast<object>());
                    messages.Add(($"Failed to parse EnvironmentEffectsFilterPreset: {value}, known types are: {valuesList}").ToConsoleMessage(LogType.Error));
                    return false;
                }
                break;
            case "headsetHapticIntensity":
                settings = settings.CopyWith(headsetHapticIntensity: float.Parse(value));
                break;
            default:
                // Reached for any name outside the cases above; the message lists the autocomplete
                // names, which omit the noteJumpBeatOffset alias.
                messages.Add(($"Can't set unknown setting type: \"{_setting.value}\"!\nKnown settings: {string.Join(", ", _setting.autocompleteValues)}").ToConsoleMessage(LogType.Error));
                return false;
        }

        // This is the only point where the modified copy replaces the player's stored settings;
        // nothing is written to disk here, since ExecuteAsync saves only when apply is true.
        _playerDataModel.playerData.SetPlayerSpecificSettings(settings);
        return true;
    }

    /// <summary>
    /// Appends one log line in the form "name: value" for a known name; values go through string
    /// interpolation, so floats and enums print with their ToString output.
    /// </summary>
    private void PrintCurrentPlayerSettings(string setting, List<ConsoleMessage> messages)
    {
        var settings = _playerDataModel.playerData.playerSpecificSettings;
        switch (setting)
        {
            case "leftHanded":
                messages.Add($"leftHanded: {settings.leftHanded}".ToConsoleMessage(LogType.Log));
                break;
            case "playerHeight":
                messages.Add($"playerHeight: {settings.playerHeight}".ToConsoleMessage(LogType.Log));
                break;
            case "automaticPlayerHeight":
                messages.Add($"automaticPlayerHeight: {settings.automaticPlayerHeight}".ToConsoleMessage(LogType.Log));
                break;
            case "sfxVolume":
                messages.Add($"sfxVolume: {settings.sfxVolume}".ToConsoleMessage(LogType.Log));
                break;
            case "reduceDebris":
                messages.Add($"reduceDebris: {settings.reduceDebris}".ToConsoleMessage(LogType.Log));
                break;
            case "advancedHud":
                messages.Add($"advancedHud: {settings.advancedHud}".ToConsoleMessage(LogType.Log));
                break;
            case "noTextsAndHuds":
                messages.Add($"noTextsAndHuds: {settings.noTextsAndHuds}".ToConsoleMessage(LogType.Log));
                break;
            case "saberTrailIntensity":
                messages.Add($"saberTrailIntensity: {settings.saberTrailIntensity}".ToConsoleMessage(LogType.Log));
                break;
            case "noteJumpDurationTypeSettings":
                messages.Add($"noteJumpDurationTypeSettings: {settings.noteJumpDurationTypeSettings}".ToConsoleMessage(LogType.Log));
                break;
            case "noteJumpFixedDuration":
                messages.Add($"noteJumpFixedDuration: {settings.noteJumpFixedDuration}".ToConsoleMessage(LogType.Log));
                break;
            case "autoRestart":
                messages.Add($"autoRestart: {settings.autoRestart}".ToConsoleMessage(LogType.Log));
                break;
            case "noFailEffects":
                messages.Add($"noFailEffects: {settings.noFailEffects}".ToConsoleMessage(LogType.Log));
                break;
            // The alias is printed under the canonical name noteJumpStartBeatOffset.
            case "noteJumpBeatOffset":
            case "noteJumpStartBeatOffset":
                messages.Add($"noteJumpStartBeatOffset: {settings.noteJumpStartBeatOffset}".ToConsoleMessage(LogType.Log));
                break;
            case "hideNoteSpawnEffect":
                messages.Add($"hideNoteSpawnEffect: {settings.hideNoteSpawnEffect}".ToConsoleMessage(LogType.Log));
                break;
            case "adaptiveSfx":
                messages.Add($"adaptiveSfx: {settings.adaptiveSfx}".ToConsoleMessage(LogType.Log));
                break;
            case "arcsHapticFeedback":
                messages.Add($"arcsHapticFeedback: {settings.arcsHapticFeedback}".ToConsoleMessage(LogType.Log));
                break;
            case "arcsVisible":
                messages.Add($"arcsVisible: {settings.arcVisibility}".ToConsoleMessage(LogType.Log));
                break;
            case "environmentEffectsFilterDefaultPreset":
                messages.Add($"environmentEffectsFilterDefaultPreset: {settings.environmentEffectsFilterDefaultPreset}".ToConsoleMessage(LogType.Log));
                break;
            case "environmentEffectsFilterExpertPlusPreset":
                messages.Add($"environmentEffectsFilterExpertPlusPreset: {settings.environmentEffectsFilterExpertPlusPreset}".ToConsoleMessage(LogType.Log));
                break;
            case "headsetHapticIntensity":
                messages.Add($"headsetHapticIntensity: {settings.headsetHapticIntensity}".ToConsoleMessage(LogType.Log));
                break;
            // An unknown name adds an error line but does not signal failure, so ExecuteAsync
            // still returns true after this.
            default:
                messages.Add(($"Can't get info on unknown setting type: \"{_setting.value}\"!\nKnown settings: {string.Join(", ", _setting.autocompleteValues)}").ToConsoleMessage(LogType.Error));
                break;
        }
    }
}
