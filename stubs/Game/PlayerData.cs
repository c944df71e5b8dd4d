// Stand-in for the game that hosts the console: the player's data, options, modifiers and agreements.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using BGLib.FileStorage;

public enum PlayerSensitivityFlag
{
    Safe,
    Explicit
}

public enum NoteJumpDurationTypeSettings
{
    Dynamic,
    Static
}

public enum ArcVisibilityType
{
    None,
    Low,
    Standard,
    High
}

public enum EnvironmentEffectsFilterPreset
{
    AllEffects,
    StrobeFilter,
    NoEffects
}

public class PlayerAgreements
{
    public const int kCurrentPlayerSensitivityFlagVersion = 1;
    public int playerSensitivityFlagVersion;

    public void AgreeToPlayerSensitivityFlag()
    {
        playerSensitivityFlagVersion = kCurrentPlayerSensitivityFlagVersion;
    }
}

public class PlayerSpecificSettings
{
    public bool leftHanded;
    public float playerHeight = 1.7f;
    public bool automaticPlayerHeight = true;
    public float sfxVolume = 0.7f;
    public bool reduceDebris;
    public bool advancedHud;
    public bool noTextsAndHuds;
    public float saberTrailIntensity = 0.5f;
    public NoteJumpDurationTypeSettings noteJumpDurationTypeSettings;
    public float noteJumpFixedDuration = 1f;
    public bool autoRestart;
    public bool noFailEffects;
    public float noteJumpStartBeatOffset;
    public bool hideNoteSpawnEffect;
    public bool adaptiveSfx;
    public bool arcsHapticFeedback = true;
    public ArcVisibilityType arcVisibility = ArcVisibilityType.Standard;
    public EnvironmentEffectsFilterPreset environmentEffectsFilterDefaultPreset;
    public EnvironmentEffectsFilterPreset environmentEffectsFilterExpertPlusPreset;
    public float headsetHapticIntensity = 0.5f;

    public PlayerSpecificSettings CopyWith(bool? leftHanded = null, float? playerHeight = null, bool? automaticPlayerHeight = null,
        float? sfxVolume = null, bool? reduceDebris = null, bool? advancedHud = null, bool? noTextsAndHuds = null,
        float? saberTrailIntensity = null, NoteJumpDurationTypeSettings? noteJumpDurationTypeSettings = null,
        float? noteJumpFixedDuration = null, bool? autoRestart = null, bool? noFailEffects = null, float? noteJumpStartBeatOffset = null,
        bool? hideNoteSpawnEffect = null, bool? adaptiveSfx = null, bool? arcsHapticFeedback = null, ArcVisibilityType? arcVisibilityType = null,
        EnvironmentEffectsFilterPreset? environmentEffectsFilterDefaultPreset = null,
        EnvironmentEffectsFilterPreset? environmentEffectsFilterExpertPlusPreset = null, float? headsetHapticIntensity = null)
    {
        var copy = (PlayerSpecificSettings)MemberwiseClone();
        copy.leftHanded = leftHanded ?? this.leftHanded;
        copy.playerHeight = playerHeight ?? this.playerHeight;
        copy.automaticPlayerHeight = automaticPlayerHeight ?? this.automaticPlayerHeight;
        copy.sfxVolume = sfxVolume ?? this.sfxVolume;
        copy.reduceDebris = reduceDebris ?? this.reduceDebris;
        copy.advancedHud = advancedHud ?? this.advancedHud;
        copy.noTextsAndHuds = noTextsAndHuds ?? this.noTextsAndHuds;
        copy.saberTrailIntensity = saberTrailIntensity ?? this.saberTrailIntensity;
        copy.noteJumpDurationTypeSettings = noteJumpDurationTypeSettings ?? this.noteJumpDurationTypeSettings;
        copy.noteJumpFixedDuration = noteJumpFixedDuration ?? this.noteJumpFixedDuration;
        copy.autoRestart = autoRestart ?? this.autoRestart;
        copy.noFailEffects = noFailEffects ?? this.noFailEffects;
        copy.noteJumpStartBeatOffset = noteJumpStartBeatOffset ?? this.noteJumpStartBeatOffset;
        copy.hideNoteSpawnEffect = hideNoteSpawnEffect ?? this.hideNoteSpawnEffect;
        copy.adaptiveSfx = adaptiveSfx ?? this.adaptiveSfx;
        copy.arcsHapticFeedback = arcsHapticFeedback ?? this.arcsHapticFeedback;
        copy.arcVisibility = arcVisibilityType ?? arcVisibility;
        copy.environmentEffectsFilterDefaultPreset = environmentEffectsFilterDefaultPreset ?? this.environmentEffectsFilterDefaultPreset;
        copy.environmentEffectsFilterExpertPlusPreset = environmentEffectsFilterExpertPlusPreset ?? this.environmentEffectsFilterExpertPlusPreset;
        copy.headsetHapticIntensity = headsetHapticIntensity ?? this.headsetHapticIntensity;
        return copy;
    }
}

public class GameplayModifiers
{
    public enum EnergyType
    {
        Bar,
        Battery
    }

    public enum EnabledObstacleType
    {
        All,
        FullHeightOnly,
        NoObstacles
    }

    /// <summary>
    /// The console's speed argument numbers these in this order.
    /// </summary>
    public enum SongSpeed
    {
        Normal,
        Faster,
        Slower,
        SuperFast
    }

    public EnergyType energyType;
    public bool instaFail;
    public EnabledObstacleType enabledObstacleType;
    public bool noBombs;
    public bool fastNotes;
    public bool strictAngles;
    public bool disappearingArrows;
    public SongSpeed songSpeed;
    public bool noArrows;
    public bool ghostNotes;
    public bool noFailOn0Energy;
    public bool proMode;
    public bool zenMode;
    public bool smallCubes;

    public GameplayModifiers CopyWith(EnergyType? energyType = null, bool? instaFail = null, EnabledObstacleType? enabledObstacleType = null,
        bool? noBombs = null, bool? fastNotes = null, bool? strictAngles = null, bool? disappearingArrows = null, SongSpeed? songSpeed = null,
        bool? noArrows = null, bool? ghostNotes = null, bool? noFailOn0Energy = null, bool? proMode = null, bool? zenMode = null,
        bool? smallCubes = null)
    {
        var copy = (GameplayModifiers)MemberwiseClone();
        copy.energyType = energyType ?? this.energyType;
        copy.instaFail = instaFail ?? this.instaFail;
        copy.enabledObstacleType = enabledObstacleType ?? this.enabledObstacleType;
        copy.noBombs = noBombs ?? this.noBombs;
        copy.fastNotes = fastNotes ?? this.fastNotes;
        copy.strictAngles = strictAngles ?? this.strictAngles;
        copy.disappearingArrows = disappearingArrows ?? this.disappearingArrows;
        copy.songSpeed = songSpeed ?? this.songSpeed;
        copy.noArrows = noArrows ?? this.noArrows;
        copy.ghostNotes = ghostNotes ?? this.ghostNotes;
        copy.noFailOn0Energy = noFailOn0Energy ?? this.noFailOn0Energy;
        copy.proMode = proMode ?? this.proMode;
        copy.zenMode = zenMode ?? this.zenMode;
        copy.smallCubes = smallCubes ?? this.smallCubes;
        return copy;
    }
}

public class PlayerData
{
    public PlayerSensitivityFlag desiredSensitivityFlag;
    public PlayerAgreements playerAgreements = new PlayerAgreements();
    [JsonInclude]
    public PlayerSpecificSettings playerSpecificSettings { get; private set; } = new PlayerSpecificSettings();
    [JsonInclude]
    public GameplayModifiers gameplayModifiers { get; private set; } = new GameplayModifiers();

    public void SetPlayerSpecificSettings(PlayerSpecificSettings settings)
    {
        playerSpecificSettings = settings;
    }

    public void SetGameplayModifiers(GameplayModifiers modifiers)
    {
        gameplayModifiers = modifiers;
    }
}

public class PlayerDataModel
{
    public const string kFileName = "PlayerData.json";
    private readonly IFileStorage _fileStorage;
    public readonly PlayerData playerData = new PlayerData();

    public PlayerDataModel(IFileStorage fileStorage)
    {
        _fileStorage = fileStorage;
    }

    public Task SaveAsync()
    {
        return _fileStorage.SaveFileAsync(kFileName, JsonSerializer.Serialize(playerData, SettingsIO.JsonOptions));
    }
}
