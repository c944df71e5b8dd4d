// Stand-in for the game that hosts the console: the song and screenshot queues. A queued level "plays" for
// its play time in real seconds on the frame loop and logs when it starts and ends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;

public enum PlaymodeOptions
{
    Autoplay,
    Recording,
    Playback
}

public static class PerformanceReport
{
    public static string CreateReportDescriptor(string reportKey, string environmentName, string levelId, string difficulty, string characteristic)
    {
        IEnumerable<string> parts = new[] { DateTime.Now.ToString("yyyyMMdd-HHmmss"), reportKey, environmentName, levelId, difficulty, characteristic };
        return string.Join("_", parts.Where(part => !string.IsNullOrEmpty(part)));
    }
}

/// <summary>
/// Plays queued levels one after another, each for its play time, calling back once a frame with the
/// seconds played so far.
/// </summary>
public class LevelQueue
{
    private class QueuedLevel
    {
        public string description;
        public float playTime;
        public Action<float> onFrame;
        public Action onFinished;
    }

    private readonly string _name;
    private readonly ICoroutineStarter _coroutineStarter;
    private readonly Queue<QueuedLevel> _queue = new Queue<QueuedLevel>();
    private bool _skipCurrent;

    public bool running { get; private set; }

    public LevelQueue(string name, ICoroutineStarter coroutineStarter)
    {
        _name = name;
        _coroutineStarter = coroutineStarter;
    }

    /// <summary>
    /// Returns true when the level waits behind another one, false when it starts at once.
    /// </summary>
    public bool Enqueue(string description, float playTime, Action<float> onFrame, Action onFinished)
    {
        _queue.Enqueue(new QueuedLevel { description = description, playTime = playTime, onFrame = onFrame, onFinished = onFinished });
        if (running)
        {
            Debug.Log($"{_name}: queued {description} behind {_queue.Count} level(s)");
            return true;
        }

        running = true;
        _coroutineStarter.StartCoroutine(PlayQueue());
        return false;
    }

    public void SkipCurrent()
    {
        _skipCurrent = true;
    }

    public void StopAll()
    {
        _queue.Clear();
        _skipCurrent = true;
    }

    private IEnumerator PlayQueue()
    {
        while (_queue.Count > 0)
        {
            QueuedLevel level = _queue.Dequeue();
            _skipCurrent = false;
            Debug.Log($"{_name}: playing {level.description} for {level.playTime}s");
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!_skipCurrent && stopwatch.Elapsed.TotalSeconds < level.playTime)
            {
                level.onFrame?.Invoke((float)stopwatch.Elapsed.TotalSeconds);
                yield return null;
            }

            Debug.Log($"{_name}: {(_skipCurrent ? "stopped" : "finished")} {level.description}");
            level.onFinished?.Invoke();
        }

        running = false;
    }
}

public class SongRunningHelper
{
    public class QueuedSongParams
    {
        public readonly BeatmapLevel beatmapLevel;
        public readonly BeatmapCharacteristic characteristic;
        public readonly BeatmapDifficulty difficulty;
        public readonly GameplayModifiers.SongSpeed songSpeed;
        public readonly PlaymodeOptions playmodeOptions;
        public readonly string reportDescriptor;
        public readonly Action songFinishedCallback;
        public readonly float startTimeSec;
        public readonly float playDurationSec;

        public QueuedSongParams(BeatmapLevel beatmapLevel, BeatmapCharacteristic characteristic, BeatmapDifficulty difficulty, bool advancedHud,
            GameplayModifiers.SongSpeed songSpeed, PlaymodeOptions playmodeOptions, string recordingPath, bool runProfiler, string reportDescriptor,
            bool zenMode, bool blockPause, Action songFinishedCallback, float startTimeSec = 0f, bool clearNotesOnStart = false, float playDurationSec = 0f)
        {
            this.beatmapLevel = beatmapLevel;
            this.characteristic = characteristic;
            this.difficulty = difficulty;
            this.songSpeed = songSpeed;
            this.playmodeOptions = playmodeOptions;
            this.reportDescriptor = reportDescriptor;
            this.songFinishedCallback = songFinishedCallback;
            this.startTimeSec = startTimeSec;
            this.playDurationSec = playDurationSec;
        }
    }

    private readonly BeatmapLevelsModel _beatmapLevelsModel;
    private readonly LevelQueue _queue;

    public SongRunningHelper(BeatmapLevelsModel beatmapLevelsModel, ICoroutineStarter coroutineStarter)
    {
        _beatmapLevelsModel = beatmapLevelsModel;
        _queue = new LevelQueue("SongRunningHelper", coroutineStarter);
    }

    public bool SongsRunning => _queue.running;

    /// <summary>
    /// The levels of the pack with the given id, or null when no pack has it.
    /// </summary>
    public BeatmapLevel[] FindBeatmapLevelPackBeatmaps(string packId, bool ignoreCase)
    {
        StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        return _beatmapLevelsModel.GetAllPacks().FirstOrDefault(pack => string.Equals(pack.packID, packId, comparison))?.AllBeatmapLevels().ToArray();
    }

    /// <summary>
    /// The level plays from startTimeSec to its end, or for playDurationSec when that is above 0.
    /// </summary>
    public bool EnqueueLevel(QueuedSongParams songParams)
    {
        float playTime = songParams.playDurationSec > 0f ? songParams.playDurationSec : songParams.beatmapLevel.songDuration - songParams.startTimeSec;
        string description = $"{songParams.beatmapLevel.levelID} {songParams.difficulty} {songParams.characteristic.SerializedName()} " +
                             $"({songParams.playmodeOptions}, speed {songParams.songSpeed}, report {songParams.reportDescriptor})";
        return _queue.Enqueue(description, playTime, null, songParams.songFinishedCallback);
    }

    public void StopCurrentLevel()
    {
        _queue.SkipCurrent();
    }

    public void StopAllLevels()
    {
        _queue.StopAll();
    }
}

public class ScreenshotLevelStarter
{
    private readonly BeatmapLevelsModel _beatmapLevelsModel;
    private readonly LevelQueue _queue;

    public ScreenshotLevelStarter(BeatmapLevelsModel beatmapLevelsModel, ICoroutineStarter coroutineStarter)
    {
        _beatmapLevelsModel = beatmapLevelsModel;
        _queue = new LevelQueue("ScreenshotLevelStarter", coroutineStarter);
    }

    public bool Screenshotting => _queue.running;

    /// <summary>
    /// Takes a screenshot at each given time (-1 at once) and, when period is above 0, every period.
    /// </summary>
    public void EnqueueScreenshotLevel(string levelId, string characteristic, string difficulty, float period, List<float> times, int captureFramerate)
    {
        BeatmapLevel level = _beatmapLevelsModel.GetBeatmapLevel(levelId);
        List<float> pendingTimes = new List<float>(times);
        float nextPeriodicTime = period;
        string description = $"{levelId} {difficulty} {characteristic} at {captureFramerate} fps";
        _queue.Enqueue(description, level.songDuration, elapsed =>
        {
            foreach (float time in pendingTimes.Where(time => time <= elapsed).ToArray())
            {
                Debug.Log($"ScreenshotLevelStarter: screenshot of {levelId} at {time}s");
                pendingTimes.Remove(time);
            }

            if (period > 0f && elapsed >= nextPeriodicTime)
            {
                Debug.Log($"ScreenshotLevelStarter: periodic screenshot of {levelId} at {nextPeriodicTime}s");
                nextPeriodicTime += period;
            }
        }, null);
    }

    public void StopScreenshotting()
    {
        _queue.StopAll();
    }
}
