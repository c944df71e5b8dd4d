/*
 * Chooses the levels for a generated run file by environment. The base command calls
 * TryGetLevelsToPlay, which groups every level in every pack by the environment it uses for the
 * chosen characteristic and difficulty. Environment keys are lowercased with the word
 * "environment" removed, and envId is lowercased before lookup, so the match ignores case. The
 * value "all" takes up to the requested count of longest levels from each environment in turn. Any
 * other value takes them from one environment, or adds an error message and fails when no matching
 * level uses it.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

[UsedImplicitlyAttribute]
public class MakeRunEnvFileCommand : MakeRunsongFileBaseCommand
{
    private readonly RequiredArgument<string> _envId = new RequiredArgument<string>("envId", "id of the environment that will have run commands generated");

    public override string commandName => "commands.makerunenvfile";
    public override string description => "Create a file containing commands to run songs from a single environment.";

    protected override bool TryGetLevelsToPlay(int desiredNumberOfLevels, string characteristic, BeatmapDifficulty difficulty, ref List<ConsoleMessage> messages, out List<BeatmapLevel> levelsToPlay)
    {
        var allBeatmapsPerEnv = new Dictionary<string, List<BeatmapLevel>>(); // indexed by environment id

        levelsToPlay = new List<BeatmapLevel>();

        foreach (BeatmapLevelPack beatmapLevelPack in _beatmapLevelsModel.GetAllPacks())
        {
            Dictionary<string, List<BeatmapLevel>> beatmapsForEnv = GetAllEnvironmentsSongsFromPack(beatmapLevelPack, difficulty, characteristic);
            foreach (var keyValuePair in beatmapsForEnv)
            {
                // Merges the per-pack groups, so an environment used by several packs yields one
                // combined list before the longest levels are picked.
                if (!allBeatmapsPerEnv.ContainsKey(keyValuePair.Key)) allBeatmapsPerEnv.Add(keyValuePair.Key, new List<BeatmapLevel>());
                allBeatmapsPerEnv[keyValuePair.Key].AddRange(keyValuePair.Value);
            }
        }

        // With "all", desiredNumberOfLevels applies per environment, so 3 environments and a limit
        // of 2 give up to 6 levels.
        if (_envId.value.ToLower() == "all")
        {
            foreach (var keyValuePair in allBeatmapsPerEnv)
            {
                BeatmapLevel[] levels = CollectFirstNLongestLevels(keyValuePair.Value, desiredNumberOfLevels);
                levelsToPlay.AddRange(levels);
            }
        }
        else
        {
            bool hasDesiredEnvironment = allBeatmapsPerEnv.TryGetValue(_envId.value.ToLower(), out var beatmapsInEnvironment);
            if (!hasDesiredEnvironment)
            {
                messages.Add($"RunSong: Could not find any {characteristic} {difficulty} songs for environment {_envId.value}".ToConsoleMessage(UnityEngine.LogType.Error));
                return false;
            }
            levelsToPlay.AddRange(CollectFirstNLongestLevels(beatmapsInEnvironment, desiredNumberOfLevels));
        }
        return true;
    }

    private Dictionary<string, List<BeatmapLevel>> GetAllEnvironmentsSongsFromPack(BeatmapLevelPack pack, BeatmapDifficulty difficulty, string characteristic)
    {
        Dictionary<string, List<BeatmapLevel>> songsPerEnvironment = new Dictionary<string, List<BeatmapLevel>>();

        foreach (BeatmapLevel beatmapLevel in pack.AllBeatmapLevels())
        {
            bool containsCharacteristic = TryGetLevelCharacteristic(beatmapLevel, characteristic, out BeatmapCharacteristic chara);
            // Levels without the characteristic, or without the difficulty under it, are skipped,
            // so a pack with no matching level adds no keys.
            if (containsCharacteristic && beatmapLevel.GetDifficulties(chara).Contains(difficulty))
            {
                // For example, an environment whose name prints as "DefaultEnvironment" becomes
                // the key "default"; Replace removes every occurrence of the word.
                string environmentName = beatmapLevel.GetEnvironmentName(chara, difficulty).ToString().ToLower();
                environmentName = environmentName.Replace("environment", "");
                if (songsPerEnvironment.TryGetValue(environmentName, out List<BeatmapLevel> list))
                    list.Add(beatmapLevel);
                else
                    songsPerEnvironment.Add(environmentName, new List<BeatmapLevel> { beatmapLevel });
            }
        }
        return songsPerEnvironment;
    }
}
