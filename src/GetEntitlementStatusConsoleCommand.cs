/*
 * Console command that reports the entitlement status of a pack, a level, or both, by asking the
 * injected entitlement model about each id given. Initialize fills both arguments' autocomplete
 * lists from the levels model, so those lists hold the packs and levels known at that moment.
 * ExecuteAsync needs at least one of the two arguments. When both are given, the pack check is
 * awaited first and its result printed before the level check starts.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitly]
public class GetEntitlementStatusConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly IEntitlementModel _entitlementModel;
    [Inject]
    private readonly BeatmapLevelsModel _beatmapLevelsModel;

    private readonly OptionalArgument<string> _packId = new OptionalArgument<string>("packId", "id of the pack to check entitlement status on", string.Empty);
    private readonly OptionalArgument<string> _levelId = new OptionalArgument<string>("levelId", "id of the level to check entitlement status on", string.Empty);

    public override string commandName => "entitlements.getstatus";
    public override string description => "Prints entitlement status of a selected pack or a level.";

    public override void Initialize()
    {
        base.Initialize();

        List<string> packIds = new List<string>();
        foreach (BeatmapLevelPack pack in _beatmapLevelsModel.GetAllPacks())
            packIds.Add(pack.packID);
        _packId.SetAutocompleteValues(packIds.ToArray());

        List<string> levelIds = new List<string>();
        // Walks every pack a second time and collects each level id in pack order, so a level
        // found in two packs is offered twice in the autocomplete list.
        foreach (BeatmapLevelPack pack in _beatmapLevelsModel.GetAllPacks())
        foreach (BeatmapLevel level in pack.AllBeatmapLevels())
            levelIds.Add(level.levelID);
        _levelId.SetAutocompleteValues(levelIds.ToArray());
    }

    protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        if (!_packId.hasValue && !_levelId.hasValue)
        {
            // This error goes straight to the console rather than into the messages list, and the
            // command then reports failure.
            _console.DisplayMessage("This command won't work without -packId or -levelId".ToConsoleMessage(UnityEngine.LogType.Error));
            return false;
        }
        if (_packId.hasValue)
        {
            // CancellationToken.None means the query cannot be cancelled from here, so the command
            // waits until the model answers.
            EntitlementStatus status = await _entitlementModel.GetPackEntitlementStatusAsync(_packId.value, System.Threading.CancellationToken.None);
            _console.DisplayMessage($"Entitlement status of pack '{_packId.value}' is '{status.ToString()}'".ToConsoleMessage(UnityEngine.LogType.Log));
        }
        if (_levelId.hasValue)
        {
            EntitlementStatus status = await _entitlementModel.GetLevelEntitlementStatusAsync(_levelId.value, System.Threading.CancellationToken.None);
            _console.DisplayMessage($"Entitlement status of level '{_levelId.value}' is '{status.ToString()}'".ToConsoleMessage(UnityEngine.LogType.Log));
        }
        return true;
    }
}
