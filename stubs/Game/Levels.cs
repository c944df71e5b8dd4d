// Stand-in for the game that hosts the console: level packs read from a JSON file (LEVELS_FILE, else the
// sample levels.json shipped beside this file), and the store's entitlement check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public enum BeatmapDifficulty
{
    Easy,
    Normal,
    Hard,
    Expert,
    ExpertPlus
}

public static class BeatmapDifficultySerializedMethods
{
    public static string SerializedName(this BeatmapDifficulty difficulty)
    {
        return difficulty.ToString();
    }
}

public enum BeatmapCharacteristic
{
    Standard,
    OneSaber,
    NoArrows,
    Legacy,
    Degree360,
    Degree90
}

public static class BeatmapCharacteristicExtensions
{
    public static string SerializedName(this BeatmapCharacteristic characteristic)
    {
        return characteristic switch
        {
            BeatmapCharacteristic.Degree360 => "360Degree",
            BeatmapCharacteristic.Degree90 => "90Degree",
            _ => characteristic.ToString()
        };
    }
}

/// <summary>
/// One playable beatmap of a level, as the levels file lists it.
/// </summary>
public class BeatmapKey
{
    public string characteristic;
    public BeatmapDifficulty difficulty;
    public string environmentName;
}

public class BeatmapLevel
{
    public string levelID;
    public string songName;
    public float songDuration;
    public List<BeatmapKey> beatmaps = new List<BeatmapKey>();

    public IEnumerable<BeatmapCharacteristic> GetCharacteristics()
    {
        return Enum.GetValues<BeatmapCharacteristic>().Where(characteristic => beatmaps.Any(beatmap => beatmap.characteristic == characteristic.SerializedName()));
    }

    public IEnumerable<BeatmapDifficulty> GetDifficulties(BeatmapCharacteristic characteristic)
    {
        return beatmaps.Where(beatmap => beatmap.characteristic == characteristic.SerializedName()).Select(beatmap => beatmap.difficulty);
    }

    public string GetEnvironmentName(BeatmapCharacteristic characteristic, BeatmapDifficulty difficulty)
    {
        return beatmaps.First(beatmap => beatmap.characteristic == characteristic.SerializedName() && beatmap.difficulty == difficulty).environmentName;
    }
}

public class BeatmapLevelPack
{
    public string packID;
    public string packName;
    public List<BeatmapLevel> levels = new List<BeatmapLevel>();

    public List<BeatmapLevel> AllBeatmapLevels()
    {
        return levels;
    }
}

public class BeatmapLevelsModel
{
    private List<BeatmapLevelPack> _packs;
    public IEntitlementModel entitlements { get; }

    public BeatmapLevelsModel(IEntitlementModel entitlements)
    {
        this.entitlements = entitlements;
        ReloadAllBeatmapLevelPacks();
    }

    public static string levelsFilePath
    {
        get
        {
            string path = Environment.GetEnvironmentVariable("LEVELS_FILE");
            return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Game", "levels.json") : path;
        }
    }

    public IEnumerable<BeatmapLevelPack> GetAllPacks()
    {
        return _packs;
    }

    /// <summary>
    /// Ids match whatever their case, so the lowercase ids offered by autocomplete resolve too.
    /// Returns null for an unknown id, logging it when logMissing is set.
    /// </summary>
    public BeatmapLevel GetBeatmapLevel(string levelId, bool logMissing = true)
    {
        BeatmapLevel level = _packs.SelectMany(pack => pack.levels).FirstOrDefault(candidate => string.Equals(candidate.levelID, levelId, StringComparison.OrdinalIgnoreCase));
        if (level == null && logMissing)
        {
            Debug.LogWarning($"No level with id {levelId}");
        }

        return level;
    }

    public void ReloadAllBeatmapLevelPacks()
    {
        _packs = JsonSerializer.Deserialize<List<BeatmapLevelPack>>(File.ReadAllText(levelsFilePath), SettingsIO.JsonOptions);
        Debug.Log($"Loaded {_packs.Count} level packs from {levelsFilePath}");
    }
}

public enum EntitlementStatus
{
    Failed,
    Owned,
    NotOwned,
    Unknown
}

public interface IEntitlementModel
{
    Task<EntitlementStatus> GetPackEntitlementStatusAsync(string packId, CancellationToken cancellationToken);
    Task<EntitlementStatus> GetLevelEntitlementStatusAsync(string levelId, CancellationToken cancellationToken);
}

/// <summary>
/// The store's purchase check. Nothing is owned here: every pack and level answers NotOwned unless a
/// test has marked it owned through its own call to MarkOwnedInTest.
/// </summary>
public class EntitlementModel : IEntitlementModel
{
    private readonly HashSet<string> _ownedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public void MarkOwnedInTest(string id)
    {
        _ownedIds.Add(id);
    }

    public Task<EntitlementStatus> GetPackEntitlementStatusAsync(string packId, CancellationToken cancellationToken)
    {
        return Task.FromResult(_ownedIds.Contains(packId) ? EntitlementStatus.Owned : EntitlementStatus.NotOwned);
    }

    public Task<EntitlementStatus> GetLevelEntitlementStatusAsync(string levelId, CancellationToken cancellationToken)
    {
        return Task.FromResult(_ownedIds.Contains(levelId) ? EntitlementStatus.Owned : EntitlementStatus.NotOwned);
    }
}
