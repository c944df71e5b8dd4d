/*
 * Chooses the levels for a generated run file by pack. With packId "all" in any case, it takes up
 * to the requested count of longest levels from every pack. Otherwise it looks the pack up through
 * the song running helper and keeps only levels that have the chosen characteristic and
 * difficulty. It then takes the longest of those, or adds an error and fails when the pack is not
 * found.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

[UsedImplicitlyAttribute]
public class MakeRunPackFileCommand : MakeRunsongFileBaseCommand
{
    private readonly RequiredArgument<string> _packId = new RequiredArgument<string>("packId", "id of the pack that will have run commands generated");

    public override string commandName => "commands.makerunpackfile";
    public override string description => "Create a file containing commands to run songs from a single pack.";

    protected override bool TryGetLevelsToPlay(int desiredNumberOfLevels, string characteristic, BeatmapDifficulty difficulty, ref List<ConsoleMessage> messages, out List<BeatmapLevel> levelsToPlay)
    {
        levelsToPlay = new List<BeatmapLevel>();
        if (_packId.value.ToLower() == "all")
        {
            foreach (BeatmapLevelPack beatmapLevelPack in _beatmapLevelsModel.GetAllPacks())
            {
                // On this path levels are not filtered by characteristic or difficulty; each pack
                // contributes up to desiredNumberOfLevels of its longest levels.
                BeatmapLevel[] beatmapLevels = CollectFirstNLongestLevels(beatmapLevelPack.AllBeatmapLevels(), desiredNumberOfLevels);
                levelsToPlay.AddRange(beatmapLevels);
            }
        }
        else
        {
            BeatmapLevel[] beatmapLevelsInPack = _songRunningHelper.FindBeatmapLevelPackBeatmaps(_packId, true);
            if (beatmapLevelsInPack == null)
            {
                messages.Add($"Could not find song pack {_packId}, try running 'songs.getpacks' command to get list of all packs".ToConsoleMessage(UnityEngine.LogType.Error));
                return false;
            }
            // A level missing the characteristic is dropped; otherwise it stays only if that
            // characteristic offers the requested difficulty.
            beatmapLevelsInPack = beatmapLevelsInPack.Where(beatmapLevel =>
            {
                bool containsCharacteristic = TryGetLevelCharacteristic(beatmapLevel, characteristic, out BeatmapCharacteristic levelCharacteristic);
                return containsCharacteristic ? beatmapLevel.GetDifficulties(levelCharacteristic).Contains(difficulty) : false;
            }).ToArray();
            BeatmapLevel[] filteredLevels = CollectFirstNLongestLevels(beatmapLevelsInPack.ToList(), desiredNumberOfLevels);
            levelsToPlay.AddRange(filteredLevels);
        }
        return true;
    }
}
