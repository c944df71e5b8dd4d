/*
 * Console command that lists every pack from the levels model as a single log message, one
 * tab-indented line per pack with its name and id, in the order GetAllPacks yields them. It takes
 * no arguments and always reports success.
 */
using JetBrains.Annotations;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitly]
public class GetPackIdsConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private readonly BeatmapLevelsModel _beatmapLevelsModel;

    public override string commandName => "songs.getpacks";
    public override string description => "Prints out all the packs ids.";

    protected override Task<bool> ExecuteAsync(System.Collections.Generic.List<ConsoleMessage> messages)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("existing pack ids:");
        foreach (BeatmapLevelPack pack in _beatmapLevelsModel.GetAllPacks())
            sb.AppendLine($"\t - pack named {pack.packName} has id: {pack.packID}");
        messages.Add(sb.ToString().ToConsoleMessage(UnityEngine.LogType.Log));
        return Task.FromResult(true);
    }
}
