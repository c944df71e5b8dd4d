/*
 * Console command "songs.screenshot" checks a level, characteristic and difficulty and parses the
 * screenshot times. It then closes the terminal view if one was injected and enqueues the level on
 * the screenshot level starter. A songId of "stop" halts screenshotting instead. With songId
 * omitted and -wait set, the command only waits for the screenshot queue to drain. Every failure
 * path also honours -wait, and waiting pairs a Task.Run thread with a coroutine through a
 * two-party Barrier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[UsedImplicitly]
public class RunSongScreenshotsConsoleCommand : ConsoleCommandBase
{
	/// <summary>
	/// Optional so the command can run with only -wait; EnqueueScreenshotLevelManually checks for a
	/// missing value itself.
	/// </summary>
	private readonly OptionalArgument<string> _songId = new OptionalArgument<string>(
		"songId",
		"id of the level that will be played / 'stop' to stop all screenshots"
	);

	/// <summary>
	/// Kept as a string and parsed later with Enum.TryParse, which is where its value is actually
	/// checked.
	/// </summary>
	private readonly OptionalArgument<string> _difficulty = new(
		"difficulty",
		"options: Easy, Normal, Hard, Expert, or ExpertPlus",
		"Hard",
		new string[] { "Easy", "Normal", "Hard", "Expert", "ExpertPlus" }
	);

	private readonly OptionalArgument<string> _characteristic = new(
		"characteristic",
		"options: Standard, OneSaber, NoArrows, Legacy, 360Degree, 90Degree",
		"Standard", 
		new string[] { 
			"Standard", 
			"OneSaber", 
			"NoArrows", 
			"Legacy",
			"360Degree",
			"90Degree",
			"standard",
			"onesaber",
			"noarrows",
			"legacy"
			}
	);

	private readonly OptionalArgument<float> _screenshotPeriod = new(
		"screenshotPeriod",
		"period of the automatic screenshotting - 0 means off",
		25f
	);

	private readonly OptionalArgument<string> _screenshotTimes = new(
		"screenshotTimes",
		"comma separated list of times a screenshot should be taken (example: 15,20,25). To make a screenshot in the immediate following frame, use -1."
	);

	private readonly OptionalArgument<int> _framerate =
		new(
			"captureFramerate",
			"Fixed framerate used for screenshotting",
			30
		);
	
	private readonly OptionalArgument<bool> _wait = new OptionalArgument<bool>(
		"wait",
		"blocking wait until the screenshot queue is finished before other commands are executed",
		false
	);

	[Inject,UsedImplicitly] 
	private readonly BeatmapLevelsModel _beatmapLevels;
	[Inject, UsedImplicitly] 
	private readonly ScreenshotLevelStarter _screenshotLevelStarter;
	[Inject, UsedImplicitly] 
	private ICoroutineStarter _coroutineStarter;
	/// <summary>
	/// May be null because injection is optional, hence the null-conditional call when closing the
	/// view.
	/// </summary>
	[InjectOptional, UsedImplicitly]
	private readonly ITerminalView? _terminalView;

	/// <summary>
	/// Two participants, the waiting task and the polling coroutine; every wait reuses it.
	/// </summary>
	private readonly Barrier _barrier = new Barrier(2);

	public override string commandName => "songs.screenshot";

	public override string description => "Generates screenshots from a given song with specified timings.";

	/// <summary>
	/// Fills songId autocompletion with every level id in its original and lower-case form, with
	/// duplicates removed.
	/// </summary>
	public override void Initialize()
    {
        base.Initialize();
        List<string> list = new List<string>();
        foreach (var pack in _beatmapLevels.GetAllPacks())
        {
            foreach(var songLevel in pack.AllBeatmapLevels())
            {
                list.Add(songLevel.levelID);
                list.Add(songLevel.levelID.ToLower());
            }
        }
        _songId.SetAutocompleteValues(list.Distinct().ToArray());
    }

    protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
	    // Exact, case-sensitive match. Stopping ignores -wait and every other argument and reports
	    // success.
	    if (_songId.value == "stop")
	    {
		    _screenshotLevelStarter.StopScreenshotting();
		    return true;
	    }
	    return await EnqueueScreenshotLevelManually(messages);
    }

    private async Task<bool> EnqueueScreenshotLevelManually(List<ConsoleMessage> messages)
	{
		// With no songId, -wait turns the command into a plain wait on the screenshot queue;
		// without -wait the missing id is an error.
		if (!_songId.hasValue)
		{
			if (_wait.value)
			{
				await WaitUntilScreenshotQueueEmpty();
				return true;
			}

			messages.Add(TerminalExtensionMethods.ToConsoleMessage("songId parameter missing!", LogType.Error));
			return false;
		}

		var songId = _songId.value;
		// A null result is reported together with a hint about listing packs or levels.
		var beatmapLevel = _beatmapLevels.GetBeatmapLevel(songId, false);
		if (beatmapLevel == null)
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				"ScreenshotLevelStarter: Failed enqueuing " + songId,
				LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"ScreenshotLevelStarter: Could not find song {songId}, try running , try running 'getlevels [packId]' command to get list of all levels for a pack or 'getpacks' to get all packs",
				LogType.Error));
			if (_wait.value) await WaitUntilScreenshotQueueEmpty();
			return false;
		}

		var perSongCancellationTokenSource = new CancellationTokenSource();
		// Any status other than Owned fails the command, after the optional wait.
		if (await _beatmapLevels.entitlements.GetLevelEntitlementStatusAsync(songId, perSongCancellationTokenSource.Token) != EntitlementStatus.Owned)
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				"ScreenshotLevelStarter: Failed enqueuing " + songId,
				LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"ScreenshotLevelStarter: User must and does not own song {songId}",
				LogType.Error));
			if (_wait.value) await WaitUntilScreenshotQueueEmpty();
			return false;
		}

		var characteristicStr = _characteristic.GetValueOrDefault();
		var supportedCharacteristics = beatmapLevel.GetCharacteristics().ToArray();
		// Exact ordinal comparison of serialized names, unlike the case-insensitive match in
		// songs.run. On failure, the error lists the level's supported names.
		var characteristicIndex = supportedCharacteristics.FindIndex(characteristic => characteristic.SerializedName() == characteristicStr);
		if (characteristicIndex == -1)
		{
			var supportedStr = string.Join(", ", supportedCharacteristics.Select(x => x.SerializedName()));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				"ScreenshotLevelStarter: Failed enqueuing " + songId,
				LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"ScreenshotLevelStarter: Song does not support specified characteristic: {characteristicStr} and only supports characteristics: {supportedStr}",
				LogType.Error));
			if (_wait.value) await WaitUntilScreenshotQueueEmpty();
			return false;
		}
		var characteristicEnum = supportedCharacteristics[characteristicIndex];

		var difficultyStr = _difficulty.GetValueOrDefault();
		// Enum.TryParse is case-sensitive here, so "hard" fails while "Hard" parses. A numeric
		// string such as "2" also parses and is then checked against the supported list.
		if (!Enum.TryParse<BeatmapDifficulty>(difficultyStr, out var beatmapDifficulty))
		{
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				"ScreenshotLevelStarter: Failed enqueuing " + songId,
				LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"ScreenshotLevelStarter: Invalid difficulty {difficultyStr}",
				LogType.Error));
			if (_wait.value) await WaitUntilScreenshotQueueEmpty();
			return false;
		}

		// Accepts only difficulties that exist for the chosen characteristic; the error echoes the
		// user's text and the supported list.
		var supportedDifficulties = beatmapLevel.GetDifficulties(characteristicEnum).ToArray();
		if (!supportedDifficulties.Contains(beatmapDifficulty))
		{
			var supportedString = string.Join(", ", supportedDifficulties.Select(x => x.ToString()));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				"ScreenshotLevelStarter: Failed enqueuing " + songId,
				LogType.Error));
			messages.Add(TerminalExtensionMethods.ToConsoleMessage(
				$"ScreenshotLevelStarter: Song does not support specified difficulty: {difficultyStr} and only supports difficulties: {supportedString}",
				LogType.Error));
			if (_wait.value) await WaitUntilScreenshotQueueEmpty();
			return false;
		}

		var captureFrameRate = _framerate.GetValueOrDefault();
		var screenshotPeriod = _screenshotPeriod.GetValueOrDefault();
		var screenshotTimes = _screenshotTimes.GetValueOrDefault();
		List<float> times;
		// A null or empty -screenshotTimes gives an empty list of times.
		if (string.IsNullOrEmpty(screenshotTimes))
		{
			times = new List<float>();
		} else
		{
			// Parses each comma-separated entry with the invariant culture, so '.' is the decimal
			// point. An entry that fails to parse becomes float.MaxValue instead of failing the
			// command: "15,abc,-1" gives [15, float.MaxValue, -1].
			times = screenshotTimes.Split(",").Select(x =>
			{
				if (float.TryParse(x, NumberStyles.Float,
					    CultureInfo.InvariantCulture, out float el))
				{
					return el;
				}
				return float.MaxValue;
			}).ToList();
		}
		
		_terminalView?.SetOpen(false);
		// Passes the characteristic and difficulty as the user's strings rather than the resolved
		// enum values, along with the period, parsed times and capture framerate.
		_screenshotLevelStarter.EnqueueScreenshotLevel(beatmapLevel.levelID, characteristicStr, difficultyStr, screenshotPeriod, times, captureFrameRate);
		if (_wait.value) await WaitUntilScreenshotQueueEmpty();
		return true;
	}

	/// <summary>
	/// Starts the polling coroutine, then returns a thread-pool task that completes once the
	/// coroutine reaches the barrier.
	/// </summary>
	private Task<bool> WaitUntilScreenshotQueueEmpty()
	{
		_coroutineStarter.StartCoroutine(WaitUntilScreenshotQueueEmptyCoroutine());
		return Task.Run(() => {
			_barrier.SignalAndWait();
		return true; 
		});
	}

	/// <summary>
	/// Checks every frame until Screenshotting is false, then signals at once, without the extra
	/// real-time second that songs.run waits.
	/// </summary>
	private IEnumerator WaitUntilScreenshotQueueEmptyCoroutine()
	{
		yield return new WaitUntil(() => {  return !_screenshotLevelStarter.Screenshotting; });
		_barrier.SignalAndWait();
	}
}
