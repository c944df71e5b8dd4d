// Stand-in for the game that hosts the console: its stored settings, their applicator and their file.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using BGLib.FileStorage;
using UnityEngine;

public enum QualityLevel
{
    Off,
    Low,
    Medium,
    High
}

public enum PauseButtonResponse
{
    Instant,
    Hold
}

public enum SceneType
{
    Menu,
    Game
}

public struct Settings
{
    public RoomSettings room;
    public ControllerSettings controller;
    public SmoothCameraSettings smoothCamera;
    public AudioSettings audio;
    public MiscSettings misc;
    public QualitySettings quality;
    public QuestSettings quest;
    public WindowSettings window;
    public CustomServerSettings customServer;
    public PerformanceToolsSettings performanceTools;
    public DebugSettings debug;
}

public struct RoomSettings
{
    public Vector3 center;
    public float rotation;
}

public struct ControllerProfile
{
    public bool builtIn;
    public int index;
}

public struct ControllerSettings
{
    public Vector3 position;
    public Vector3 rotation;
    public bool hapticFeedback;
    public ControllerProfile selectedProfile;
}

public struct SmoothCameraSettings
{
    public bool enabled;
    public float fov;
    public float smoothPosition;
    public float smoothRotation;
    public bool thirdPersonEnabled;
    public Vector3 thirdPersonPosition;
    public Vector3 thirdPersonRotation;
}

public struct AudioSettings
{
    public float volume;
    public float ambientVolumeScale;
    public float latency;
    public bool overrideLatency;
}

public struct MiscSettings
{
    public string language;
    public PauseButtonResponse pauseButtonResponse;
}

public struct QualitySettings
{
    public float renderViewportScale;
    public float vrResolutionScale;
    public float menuVRResolutionScaleMultiplier;
    public int antiAliasingLevel;
    public int targetFramerate;
    public int vSyncCount;
    public int maxQueuedFrames;
    public QualityLevel mainEffect;
    public bool bloom;
    public QualityLevel mirror;
    public bool obstacles;
    public bool screenDisplacementEffects;
    public bool smokeGraphics;
    public bool burnMarkTrails;
    public int maxShockwaveParticles;
    public int maxNumberOfCutSoundEffects;
}

public struct QuestSettings
{
    public QualityLevel foveatedRenderingMenu;
    public QualityLevel foveatedRenderingGameplay;
    public bool eyeTrackedFoveatedRendering;
    public bool dynamicFoveatedRendering;
}

public struct WindowSettings
{
    public bool fullscreen;
    public Vector2Int resolution;
}

public struct CustomServerSettings
{
    public bool useCustomEnvironment;
    public string hostName;
}

public struct PerformanceToolsSettings
{
    public bool recordFps;
    public bool showFps;
    public bool showMemory;
    public bool saveScreenshot;
}

public struct DebugSettings
{
    public bool showBeatmapLevelVersion;
    public bool disableVRTrackingInAutoplayPS4;
}

public class SettingsManager
{
    public Settings settings;
}

/// <summary>
/// Pushes settings to the running game; here it logs what it applies.
/// </summary>
public class SettingsApplicatorSO
{
    public void ApplyGameSettings(ref Settings settings)
    {
        Debug.Log($"Applying game settings: volume {settings.audio.volume}, language {settings.misc.language}");
    }

    public void ApplyGraphicSettings(ref Settings settings, SceneType sceneType)
    {
        Debug.Log($"Applying graphic settings for {sceneType}: vr resolution scale {settings.quality.vrResolutionScale}, mirror {settings.quality.mirror}");
    }

    public void ApplyWindowSettings(ref WindowSettings window)
    {
        Debug.Log($"Applying window settings: fullscreen {window.fullscreen}, {window.resolution.x}x{window.resolution.y}");
    }
}

public static class SettingsIO
{
    public const string kFileName = "settings.json";
    internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    public static Task SaveAsync(IFileStorage fileStorage, Settings settings)
    {
        return fileStorage.SaveFileAsync(kFileName, JsonSerializer.Serialize(settings, JsonOptions));
    }
}
