/*
 * Shared flow for commands that write a text file of songs.run commands. ExecuteAsync asks the
 * subclass for levels through TryGetLevelsToPlay. It then writes one run line per level plus a
 * final stop line to a file under the platform's persistent data path. When exec is set, it queues
 * commands.execfromfile for that file ahead of other input. A failed step returns false and skips
 * the remaining steps. Unknown arguments are accepted and appended to every generated run line, so
 * extra options pass through to songs.run.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenject;

[UsedImplicitly]
public abstract class MakeRunsongFileBaseCommand : ConsoleCommandBase
{
    [Inject]
    protected readonly SongRunningHelper _songRunningHelper;
    [Inject]
    protected readonly BeatmapLevelsModel _beatmapLevelsModel;

    private readonly RequiredArgument<string> _filePath = new RequiredArgument<string>("filePath", "path of the command file to generate");
    protected readonly OptionalArgument<BeatmapDifficulty> _difficulty = new OptionalArgument<BeatmapDifficulty>("difficulty", "options: 0 is easy, 1 is normal, 2 is hard, 3 is expert, 4 is expert+", BeatmapDifficulty.Hard);
    protected readonly OptionalArgument<string> _characteristic = new OptionalArgument<string>("characteristic", "options: Standard, OneSaber, NoArrows, Legacy, 360Degree, 90Degree", "Standard",
        new string[] { "Standard", "OneSaber", "NoArrows", "Legacy", "360Degree", "90Degree" });
    /// <summary>
    /// 0, or any value not below the number of available levels, means all levels are used; see
    /// CollectFirstNLongestLevels.
    /// </summary>
    private readonly OptionalArgument<int> _maxNumberOfLevels = new OptionalArgument<int>("maxNumberOfLevels", "max number of levels generated, when set will use the levels with longest duration", 0);
    private readonly OptionalArgument<bool> _exec = new OptionalArgument<bool>("exec", "Execute the generated file immediately", false);

    public override bool AllowsUnknownArguments => true;

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        BeatmapDifficulty difficulty = _difficulty.GetValueOrDefault();
        string characteristic = _characteristic.GetValueOrDefault();

        // When the subclass returns false it has already added its own error to messages, so
        // nothing more is reported here.
        if (!TryGetLevelsToPlay(_maxNumberOfLevels.value, characteristic, difficulty, ref messages, out List<BeatmapLevel> levelsToPlay))
            return Task.FromResult(false);

        if (!GenerateCommandFile(ref messages, levelsToPlay))
            return Task.FromResult(false);

        // Queued first, so the generated file runs before other pending input; it is passed the
        // filePath value as given, not the combined path built in GenerateCommandFile.
        if (_exec.GetValueOrDefault()) _console.QueueNewInputFirst($"commands.execfromfile {_filePath.value}");

        return Task.FromResult(true);
    }

    private bool GenerateCommandFile(ref List<ConsoleMessage> messages, List<BeatmapLevel> levelsToPlay)
    {
        // A relative filePath is placed under the persistent data path; an absolute filePath makes
        // Path.Combine return it unchanged.
        string path = Path.Combine(FileUtility.GetPlatformPersistentDataPath(true), _filePath.value);
        try
        {
            using StreamWriter streamWriter = new StreamWriter(path);
            foreach (BeatmapLevel beatmapLevel in levelsToPlay)
            {
                // For a level with id abc at Hard with Standard, this gives "songs.run abc
                // -difficulty Hard -characteristic Standard " followed by the unknown arguments
                // joined with spaces.
                string command = $"songs.run {beatmapLevel.levelID} -difficulty {_difficulty.GetValueOrDefault()} -characteristic {_characteristic.GetValueOrDefault()} " +
                                    string.Join(" ", unknownArguments);
                streamWriter.WriteLine(command);
                messages.Add(new ConsoleMessage(command, UnityEngine.LogType.Log));
            }
            // Written after the level lines even when the list is empty, so every file that is
            // written successfully ends with a stop line.
            string stopCommand = "songs.run stop -wait";
            streamWriter.WriteLine(stopCommand);
            messages.Add(new ConsoleMessage(stopCommand, UnityEngine.LogType.Log));
        }
        catch (System.Exception ex)
        {
            // Any exception from opening or writing the file becomes one error message, and the
            // command fails.
            messages.Add(ex.Message.ToConsoleMessage(UnityEngine.LogType.Error));
            return false;
        }

        return true;
    }

    protected BeatmapLevel[] CollectFirstNLongestLevels(List<BeatmapLevel> fromLevels, int numberOfLevels)
    {
        // Non-positive or too-large counts mean all levels: with 10 levels, a count of 0 or 15
        // returns all 10 longest first, while 3 returns the three longest.
        if (numberOfLevels <= 0 || numberOfLevels >= fromLevels.Count) numberOfLevels = fromLevels.Count;

        List<BeatmapLevel> orderedList = new List<BeatmapLevel>(fromLevels);
        // Sorts a copy in descending songDuration order, so the caller's list keeps its order;
        // List.Sort is not stable, so levels of equal length may come out in any order.
        orderedList.Sort((a, b) => b.songDuration.CompareTo(a.songDuration));
        BeatmapLevel[] firstNlongestLevels = new BeatmapLevel[numberOfLevels];
        orderedList.CopyTo(0, firstNlongestLevels, 0, numberOfLevels);
        return firstNlongestLevels;
    }

    protected bool TryGetLevelCharacteristic(BeatmapLevel beatmapLevel, string characteristic, out BeatmapCharacteristic characteristicEnum)
    {
        // Compares each characteristic's serialized name with the argument, ignoring case; the
        // first match wins, and when none matches the out value is default and false is returned.
        foreach (BeatmapCharacteristic beatmapCharacteristic in beatmapLevel.GetCharacteristics().ToArray())
            if (beatmapCharacteristic.SerializedName().Equals(characteristic, System.StringComparison.OrdinalIgnoreCase))
            {
                characteristicEnum = beatmapCharacteristic;
                return true;
            }
        characteristicEnum = default;
        return false;
    }

    protected abstract bool TryGetLevelsToPlay(int desiredNumberOfLevels, string characteristic, BeatmapDifficulty difficulty, ref List<ConsoleMessage> messages, out List<BeatmapLevel> levelsToPlay);
}
