/*
 * Console command that lists the song name and level id of every level in one pack. Initialize
 * offers every pack id from the levels model as autocomplete values for the required packId
 * argument. ExecuteAsync looks the pack up through the song running helper and writes one
 * multi-line log message, or an error when the lookup returns null.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitly]
public class GetLevelIdsConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly SongRunningHelper _songRunningHelper;
    [Inject]
    private readonly BeatmapLevelsModel _beatmapLevelsModel;


    private readonly RequiredArgument<string> _packId = new RequiredArgument<string>("packId", "id of the pack from which we will list level ids");

    public override string commandName => "songs.getlevels";
    public override string description => "Prints out all the level ids for specified pack.";

    public override void Initialize()
    {
        base.Initialize();
        List<string> orderedPacks = new List<string>();
        foreach (BeatmapLevelPack pack in _beatmapLevelsModel.GetAllPacks())
            orderedPacks.Add(pack.packID);
        _packId.SetAutocompleteValues(orderedPacks.ToArray());
    }

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // A null result is treated as "no pack with this id"; the argument object itself is handed
        // to the helper.
        BeatmapLevel[] selectedLevelPack = _songRunningHelper.FindBeatmapLevelPackBeatmaps(_packId, false);
        if (selectedLevelPack == null)
        {
            messages.Add($"did not find any pack with id: {_packId} , try running command 'getpacks' to list all available pack ids".ToConsoleMessage(UnityEngine.LogType.Error));
            // The method runs synchronously, so results are wrapped in already-completed tasks.
            return Task.FromResult(false);
        }

        // All levels go into a single message: a header line, then one tab-indented line per level
        // in the order the helper returned them.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine($"existing levels ids for pack with {_packId} are:");
        foreach (BeatmapLevel beatmapLevel in selectedLevelPack)
            sb.AppendLine($"\t - song named {beatmapLevel.songName} has level id: {beatmapLevel.levelID}");
        messages.Add(sb.ToString().ToConsoleMessage(UnityEngine.LogType.Log));
        return Task.FromResult(true);
    }
}
