/*
 * Sets the performance-tools showMemory setting from a required bool argument. A bare -enable
 * counts as true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Zenject;

[UsedImplicitly]
public class EnableMemoryTrackerConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly SettingsManager _settingsManager;

    private readonly RequiredArgument<bool> _enable = new RequiredArgument<bool>("enable", "toggles memory tracker on/off based on value", new[] { "true", "false" });
    public override string commandName => "settings.memorytracker.enable";
    public override string description => "When enabled it displays in-game UI that shows memory usage";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // The argument converts implicitly to its parsed bool value.
        _settingsManager.settings.performanceTools.showMemory = _enable;
        return Task.FromResult(true);
    }
}
