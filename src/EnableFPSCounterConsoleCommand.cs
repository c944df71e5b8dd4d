/*
 * Sets the performance-tools showFps setting from a required bool argument. Typing -enable alone
 * counts as true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Zenject;

[UsedImplicitly]
public class EnableFPSCounterConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly SettingsManager _settingsManager;

    private readonly RequiredArgument<bool> _enable = new RequiredArgument<bool>("enable", "toggles on/off fps counter based on value", new[] { "true", "false" });
    public override string commandName => "settings.fpscounter.enable";
    public override string description => "When enabled displays in-game UI overlay that shows fps";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // The argument converts implicitly to its parsed bool value.
        _settingsManager.settings.performanceTools.showFps = _enable;
        return Task.FromResult(true);
    }
}
