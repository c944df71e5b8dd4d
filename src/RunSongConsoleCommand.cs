/*
 * Console command "songs.run" checks a level id and its options, then hands a complete song
 * request to the song running helper. Initialize fills level-id autocompletion from every pack.
 * The ids "stop" and "skip" skip all checks and act on the running queue instead. With -wait, the
 * command blocks before and after enqueuing. It does this by pairing a Task.Run thread with a
 * coroutine through a two-party Barrier, which the coroutine signals once no song is running.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

[UsedImplicitly]
public class RunSongConsoleCommand : ConsoleCommandBase
{
	private readonly RequiredArgument<string> _levelId = new RequiredArgument<string>(
		"songId",
		"id of the level that will be played"
		);
	private readonly OptionalArgument<bool> _runAutoplay = new OptionalArgument<bool>(
		"autoplay", 
		"when true autoplay will be activated for the song", 
		true
	);
	private readonly OptionalArgument<bool> _runUnityProfiler = new OptionalArgument<bool>(
		"profile",
		"when true Unity profiler will be activated for the song",
		false
	);
	private readonly OptionalArgument<BeatmapDifficulty> _difficulty = new OptionalArgument<BeatmapDifficulty>(
		"difficulty",
		"options: 0 is easy, 1 is normal, 2 is hard, 3 is expert, 4 is expert+",
		BeatmapDifficulty.Hard
		);
	private readonly OptionalArgument<string> _characteristic = new OptionalArgument<string>(
		"characteristic",
		"options: Standard, OneSaber, NoArrows, Legacy, 360Degree, 90Degree",
		"Standard", 
		new string[] { 
			"Standard", 
			"OneSaber", 
			"NoArrows", 
			"Legacy",
			"360Degree",
			"90Degree" 
		}
		);
	private readonly OptionalArgument<bool> _advancedHud = new OptionalArgument<bool>(
		"hud",
		"toggles advanced hud on/off",
		true
		);
	private readonly OptionalArgument<bool> _zenMode = new OptionalArgument<bool>(
		"zen",
		"toggles Zen mode on/off",
		false
		);
	private readonly OptionalArgument<GameplayModifiers.SongSpeed> _songSpeed = new OptionalArgument<GameplayModifiers.SongSpeed>(
		"speed",
		"options: 0 is normal, 1 is faster, 2 is slower, 3 is super fast",
		GameplayModifiers.SongSpeed.Normal
	);
	private readonly OptionalArgument<bool> _blockPause = new OptionalArgument<bool>(
		"blockPause",
		"if set to true it's not possible to pause while the song is running",
		false
	);
	private readonly OptionalArgument<bool> _wait = new OptionalArgument<bool>(
		"wait",
		"blocking wait until the songs queue is finished before other commands are executed",
		false
	);
	private readonly OptionalArgument<string> _recordingRelativePath = new OptionalArgument<string>(
		"recording",
		"it will play the recording if the relative path is provided, it has more priority than autoplay",
		string.Empty
	);
	private readonly OptionalArgument<string> _reportKey = new OptionalArgument<string>(
		"reportKey",
		"an extra tag appended to report file names (alongside the auto-generated per-song timestamp)",
		string.Empty
	);
	private readonly OptionalArgument<float> _startTimeSec = new OptionalArgument<float>(
		"startTimeSec",
		"start the song this many seconds in (0 = from the beginning)",
		0f
	);
	private readonly OptionalArgument<bool> _clearNotesOnStart = new OptionalArgument<bool>(
		"clearNotesOnStart",
		"uses practice-mode seek when starting mid-song: starts slightly before -startTimeSec and clears notes scheduled earlier (default false). No effect when -startTimeSec is 0.",
		false
	);
	private readonly OptionalArgument<float> _playDurationSec = new OptionalArgument<float>(
		"playDurationSec",
		"stop the song after this many song-time seconds (same unit as -startTimeSec). 0 = play to natural end (default). Speed modifiers shorten wall-clock proportionally.",
		0f
	);

	[Inject] 
	protected readonly SongRunningHelper _songRunningHelper;
	[Inject] 
	protected readonly BeatmapLevelsModel _beatmapLevelsModel;
	[Inject] private ICoroutineStarter _coroutineStarter;

	/// <summary>
	/// Shared by both -wait phases. The waiting task and WaitUntilSongQueueEmptyCoroutine are its
	/// two participants, so each SignalAndWait returns only after both have signaled. The barrier
	/// is then ready for the next wait.
	/// </summary>
	private readonly Barrier _barrier = new Barrier(2);

	public override string commandName => "songs.run";

	public override string description => "Runs a song with specified song id. Supports -startTimeSec to begin mid-song (in seconds), -clearNotesOnStart to control whether earlier notes are skipped, and -playDurationSec to stop the song after N song-time seconds.";

	/// <summary>
	/// Adds each level id both as-is and lower-cased. Distinct then drops the copy when an id is
	/// already lower-case: "abc" yields one entry, while "Abc" yields "Abc" and "abc".
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		List<string> list = new List<string>();
		foreach (var pack in _beatmapLevelsModel.GetAllPacks())
		{
			foreach(var songLevel in pack.AllBeatmapLevels())
			{
				list.Add(songLevel.levelID);
				list.Add(songLevel.levelID.ToLower());
			}
		}
		_levelId.SetAutocompleteValues(list.Distinct().ToArray());
	}

	/// <summary>
	/// Reserved level-id values that act on the queue instead of naming a level. The switch matches
	/// them exactly, so "Stop" is looked up as a level id.
	/// </summary>
	private const string kStopSongQueueCommand = "stop";
	private const string kSkipSongQueueCommand = "skip";

	protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
	{
		// -wait waits here and after enqueuing; -wait false does not.
		if (_wait.value)
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage($"RunSong: waiting until queue is empty to enqueue {_levelId.value}", LogType.Log));
			await WaitUntilSongQueueEmpty();
		}

		// Runs after the optional pre-wait, so with -wait true a stop or skip is issued only once
		// the helper reports no song running.
		switch (_levelId.value)
		{
			case kStopSongQueueCommand:
				_songRunningHelper.StopAllLevels();
				messages.Add(TerminalExtensionMethods.ToConsoleMessage("RunSong: Stopping playlist", LogType.Log));
				return true;
			case kSkipSongQueueCommand:
				_songRunningHelper.StopCurrentLevel();
				messages.Add(TerminalExtensionMethods.ToConsoleMessage("RunSong: Skipping current level", LogType.Log));
				return true;
		}

		var recordingPath = _recordingRelativePath.GetValueOrDefault();
		// A non-blank recording path always selects Playback. Otherwise -autoplay (default true)
		// picks Autoplay, or Recording when false. Example: path "" with autoplay false gives
		// Recording; path "run1" with autoplay true gives Playback.
		var playOptions = string.IsNullOrWhiteSpace(recordingPath)
			? _runAutoplay.GetValueOrDefault()
				? PlaymodeOptions.Autoplay
				: PlaymodeOptions.Recording
			: PlaymodeOptions.Playback;
		var beatmapDifficulty = _difficulty.GetValueOrDefault();
		var characteristic = _characteristic.GetValueOrDefault();
		var songSpeed = _songSpeed.GetValueOrDefault();

		// A null result ends the command with an error and false before anything is queued.
		var beatmapLevel = _beatmapLevelsModel.GetBeatmapLevel(_levelId.value);
		if (beatmapLevel == null)
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage($"RunSong: Could not find song {_levelId.value}", LogType.Error));
			return false;
		}
		var perSongCancellationTokenSource = new CancellationTokenSource();
		// Only an Owned status lets the command continue; any other entitlement status fails it.
		if (await _beatmapLevelsModel.entitlements.GetLevelEntitlementStatusAsync(beatmapLevel.levelID, perSongCancellationTokenSource.Token) != EntitlementStatus.Owned)
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage($"RunSong: Failed enqueuing {beatmapLevel.levelID}", LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"RunSong: User must and does not own song {beatmapLevel.levelID}",
				LogType.Error));
			return false;
		}

		// Matches -characteristic against the characteristics this level actually has, so a listed
		// option the level lacks still fails.
		if (!TryGetLevelCharacteristic(beatmapLevel, characteristic, out var characteristicEnum))
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage($"RunSong: Failed enqueuing {beatmapLevel.levelID}", LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"RunSong: Song does not support specified characteristic: {characteristic}",
				LogType.Error));
			return false;
		}

		// Difficulty is checked per characteristic, and the error lists what that characteristic
		// offers.
		var supportedDifficulties = beatmapLevel.GetDifficulties(characteristicEnum).ToArray();
		if (!supportedDifficulties.Contains(beatmapDifficulty))
		{
			var supportedString = string.Join(", ", supportedDifficulties.Select(x => x.ToString()));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage($"RunSong: Failed enqueuing {beatmapLevel.levelID}", LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"RunSong: Song does not support specified difficulty: {beatmapDifficulty} and only supports difficulties: {supportedString}",
				LogType.Error));
			return false;
		}

		// Uses the characteristic string as the user typed it, not the resolved enum, together
		// with the optional -reportKey, environment name, level id and serialized difficulty name.
		string reportDescriptor = PerformanceReport.CreateReportDescriptor(
			_reportKey.GetValueOrDefault(),
			beatmapLevel.GetEnvironmentName(characteristicEnum, beatmapDifficulty),
			beatmapLevel.levelID,
			BeatmapDifficultySerializedMethods.SerializedName(beatmapDifficulty),
			characteristic
		);

		bool zenMode = _zenMode.GetValueOrDefault();
		bool advancedHud = _advancedHud.GetValueOrDefault();
		bool blockPause = _blockPause.GetValueOrDefault();
		// startTimeSec, clearNotesOnStart and playDurationSec are passed through unchanged as
		// named arguments.
		var songParams = new SongRunningHelper.QueuedSongParams(
			beatmapLevel,
			characteristicEnum,
			beatmapDifficulty,
			advancedHud,
			songSpeed,
			playOptions,
			recordingPath,
			_runUnityProfiler.GetValueOrDefault(),
			reportDescriptor,
			zenMode,
			blockPause,
			null,
			startTimeSec: _startTimeSec.GetValueOrDefault(),
			clearNotesOnStart: _clearNotesOnStart.GetValueOrDefault(),
			playDurationSec: _playDurationSec.GetValueOrDefault()
			);

		// The returned flag only chooses the reply wording: true reports the song as enqueued,
		// false reports it as starting. Both paths return true.
		var isQueued = _songRunningHelper.EnqueueLevel(songParams);
		messages.Add(TerminalExtensionMethods.ToConsoleMessage(isQueued
			? $"RunSong: Enqueuing song {beatmapLevel.levelID}"
			: $"RunSong: Starting song {beatmapLevel.levelID} {beatmapDifficulty} {characteristic}", LogType.Log));
		
		// Second -wait phase: the task completes only after the coroutine sees no song running and
		// its extra second has passed.
		if (_wait.value) await WaitUntilSongQueueEmpty();
		return true;
	}
	/// <summary>
	/// Returns the first of the level's characteristics whose serialized name matches
	/// case-insensitively, so "onesaber" matches OneSaber. With no match, the out value is Standard
	/// and the result is false.
	/// </summary>
	protected bool TryGetLevelCharacteristic(BeatmapLevel beatmapLevel, string characteristic, out BeatmapCharacteristic characteristicEnum)
	{
		foreach (var c in beatmapLevel.GetCharacteristics().ToArray())
		{
			if (c.SerializedName().Equals(characteristic, StringComparison.OrdinalIgnoreCase))
			{
				characteristicEnum = c;
				return true;
			}
		}
		characteristicEnum = BeatmapCharacteristic.Standard;
		return false;
	}

	/// <summary>
	/// Starts the polling coroutine, then returns a thread-pool task that blocks on the barrier
	/// until the coroutine signals.
	/// </summary>
	private Task<bool> WaitUntilSongQueueEmpty()
	{
		_coroutineStarter.StartCoroutine(WaitUntilSongQueueEmptyCoroutine());
		return Task.Run(() => {
			_barrier.SignalAndWait();
		return true; 
		});
	}

	/// <summary>
	/// WaitUntil checks the condition every frame. Once SongsRunning is false, it waits one more
	/// real-time second, unaffected by time scale, before releasing the waiting task through the
	/// barrier.
	/// </summary>
	private IEnumerator WaitUntilSongQueueEmptyCoroutine()
	{
		yield return new WaitUntil(() => {  return !_songRunningHelper.SongsRunning; });
		yield return new WaitForSecondsRealtime(1f);
		_barrier.SignalAndWait();
	}
}
