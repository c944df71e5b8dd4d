/*
 * Console command that reads or changes the player's desired sensitivity flag. A supplied
 * sensitivity is written into player data first. With apply false the change stays in memory and
 * the command only reports the value. With apply true it records agreement to the sensitivity
 * flag, saves player data, and reloads all beatmap level packs so listings follow the flag. A
 * failed save restores the flag and the agreement version captured at the start.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitlyAttribute]
public class PlayerSensitivitySettingsCommand : ConsoleCommandBase
{
    public override string commandName => "settings.playerdata.desiredsensitivityflag";
    public override string description => "Change the player sensitivity, allowing showing or hiding explicit songs";

    [Inject]
    private readonly PlayerDataModel _playerDataModel;
    [Inject]
    private readonly BeatmapLevelsModel _beatmapLevelsModel;

    private OptionalArgument<PlayerSensitivityFlag> _setting = new OptionalArgument<PlayerSensitivityFlag>("sensitivity", "Desired player sensitivity settings (omit to apply the current value)", PlayerSensitivityFlag.Safe);
    private OptionalArgument<bool> _apply = new OptionalArgument<bool>("apply", "Save and reload so the current value applies now (default true); false only stages it in memory", true);

    protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // Both values are captured before anything changes, so the catch block can restore them if
        // saving fails.
        PlayerSensitivityFlag previousSensitivityFlag = _playerDataModel.playerData.desiredSensitivityFlag;
        int previousAgreementVersion = _playerDataModel.playerData.playerAgreements.playerSensitivityFlagVersion;

        if (_setting.hasValue)
        {
            _playerDataModel.playerData.desiredSensitivityFlag = _setting.value;
        }

        // Without apply, nothing is saved and no packs are reloaded; a staged value stays only in
        // memory.
        if (!_apply.GetValueOrDefault())
        {
            if (_setting.hasValue)
                messages.Add(TerminalExtensionMethods.ToConsoleMessage($"Staged sensitivity {_playerDataModel.playerData.desiredSensitivityFlag} in memory (apply=false); run with -apply true to save and reload.", UnityEngine.LogType.Log));
            else
                messages.Add(TerminalExtensionMethods.ToConsoleMessage($"Current sensitivity: {_playerDataModel.playerData.desiredSensitivityFlag}", UnityEngine.LogType.Log));
            return true;
        }

        // Agreement is recorded even when no sensitivity was given, so running with no arguments
        // saves and reapplies the current value.
        _playerDataModel.playerData.playerAgreements.AgreeToPlayerSensitivityFlag();

        try
        {
            await _playerDataModel.SaveAsync();
        }
        catch (System.Exception e)
        {
            // Roll back the in-memory change so we don't leave the game inconsistent with disk.
            _playerDataModel.playerData.desiredSensitivityFlag = previousSensitivityFlag;
            _playerDataModel.playerData.playerAgreements.playerSensitivityFlagVersion = previousAgreementVersion;
            messages.Add(TerminalExtensionMethods.ToConsoleMessage($"Failed to save sensitivity; reverted: {e.Message}", UnityEngine.LogType.Error));
            return false;
        }

        // The reload happens only after a successful save, so the level listing never reflects a
        // flag that failed to save.
        _beatmapLevelsModel.ReloadAllBeatmapLevelPacks();
        messages.Add(TerminalExtensionMethods.ToConsoleMessage($"Applied sensitivity {_playerDataModel.playerData.desiredSensitivityFlag} and reloaded level packs. Re-enter level selection to see the change.", UnityEngine.LogType.Log));
        return true;
    }
}
