/*
 * Sets the performance-tools recordFps setting from a required bool argument and reports the
 * change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[UsedImplicitly]
public class EnableFPSRecorderConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly SettingsManager _settingsManager;

    private readonly RequiredArgument<bool> _enable = new RequiredArgument<bool>("enable", "toggles fps recorder on/off based on value", new[] { "true", "false" });
    public override string commandName => "settings.fpsrecorder.enable";
    public override string description => "When enabled each played song will generate fps reports";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        _settingsManager.settings.performanceTools.recordFps = _enable;
        // Interpolation uses the argument's ToString, so the message reads e.g. "Setting
        // performanceTools.recordFps to -enable=true" rather than just the bool.
        messages.Add($"Setting performanceTools.recordFps to {_enable}".ToConsoleMessage(LogType.Log));
        return Task.FromResult(true);
    }
}
