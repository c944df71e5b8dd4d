/*
 * Drives each console job end to end through a fresh ConsoleSession. A test types one or more
 * command lines with Run, which returns the output written from queuing the line until the
 * terminal is idle. It then checks that text, the state of game objects resolved from the
 * session's container, or files written under the session's own data folder. xUnit builds a new
 * class instance for every test, so each test boots its own container and gets a new temporary
 * folder.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// One test a job of the console, each typed as a user would.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Built per test, so the data folder is empty at the start and settings, player data and run
    /// files from other tests are not present.
    /// </summary>
    private readonly ConsoleSession _session = new ConsoleSession();

    [Fact]
    public void HelpListsCommandsAndDescribesOne()
    {
        string list = _session.Run("help");
        Assert.Contains("\t- songs.run", list);
        Assert.Contains("\t- cvar.float", list);
        // The named -command argument selects one command's usage, and required arguments are
        // marked with "[Required]".
        string usage = _session.Run("help -command songs.getlevels");
        Assert.Contains("-packId [Required]", usage);
    }

    [Fact]
    public void DelayHoldsBackTheCommandsAfterIt()
    {
        // The stopwatch starts before the line is queued, and Run returns only when the terminal
        // is idle, so 1.2 seconds must have passed before the later cvar.int could finish.
        var stopwatch = Stopwatch.StartNew();
        string output = _session.Run("delay -seconds 1.2; cvar.int");
        Assert.True(stopwatch.Elapsed.TotalSeconds >= 1.2);
        Assert.True(output.IndexOf("Delay console command thread finished") < output.IndexOf("Available int cvars"));
    }

    [Fact]
    public void PerformanceToolsSwitchOnAndOff()
    {
        // The fps counter and recorder take their value by position, while the memory tracker
        // takes it as the named -enable argument.
        _session.Run("settings.fpscounter.enable true; settings.fpsrecorder.enable true; settings.memorytracker.enable -enable true");
        // Only the recorder is switched off; the counter and memory tracker set on the previous
        // line must stay on.
        _session.Run("settings.fpsrecorder.enable false");
        PerformanceToolsSettings tools = _session.Get<SettingsManager>().settings.performanceTools;
        Assert.True(tools.showFps);
        Assert.False(tools.recordFps);
        Assert.True(tools.showMemory);
    }

    [Fact]
    public void CommandsFileRunsAheadOfQueuedInput()
    {
        // File.WriteAllLines does not create folders, so the session's fresh data folder is made
        // first.
        Directory.CreateDirectory(_session.dataPath);
        File.WriteAllLines(Path.Combine(_session.dataPath, "commands.txt"), new[] { "cvar.int physics.iterations 3", "cvar.int render.maxLights 2" });
        string output = _session.Run("commands.execfromfile -path commands.txt; cvar.int physics.iterations");
        // The file's lines are echoed in file order.
        Assert.True(output.IndexOf("> cvar.int physics.iterations 3") < output.IndexOf("> cvar.int render.maxLights 2"));
        // The "\n" pins this to the bare command typed after the semicolon, since "> cvar.int
        // physics.iterations" alone would also match the file's first echo. The order shows the
        // file's commands run ahead of what follows on the same line.
        Assert.True(output.IndexOf("> cvar.int render.maxLights 2") < output.IndexOf("> cvar.int physics.iterations\n"));
    }

    [Fact]
    public void GameSettingIsReadChangedAppliedAndSaved()
    {
        // One line sets the value, applies it and saves; the next Run reads it back through the
        // same command without -value.
        _session.Run("settings.game -setting audio.volume -value 0.5 -apply true");
        Assert.Contains("Value of \"audio.volume\" is \"0.5\"", _session.Run("settings.game -setting audio.volume"));
        // SettingsIO writes indented JSON of the struct's fields, giving the "name": value form
        // that is matched here.
        Assert.Contains("\"volume\": 0.5", File.ReadAllText(Path.Combine(_session.dataPath, SettingsIO.kFileName)));
    }

    [Fact]
    public void GameplayModifierIsReadAndChanged()
    {
        // The reply reports the new value, and the model's own modifier field is checked too.
        Assert.Contains("noBombs currently set as True", _session.Run("settings.playerdata.gameplaymodifier -modifierName noBombs -set true"));
        Assert.True(_session.Get<PlayerDataModel>().playerData.gameplayModifiers.noBombs);
    }

    [Fact]
    public void PlayerOptionIsChangedAndSaved()
    {
        // The -apply flag makes the change reach the player data file read on the next line.
        Assert.Contains("playerHeight: 1.8", _session.Run("settings.playerdata.playeroptions -setting playerHeight -value 1.8 -apply true"));
        Assert.Contains("\"playerHeight\": 1.8", File.ReadAllText(Path.Combine(_session.dataPath, PlayerDataModel.kFileName)));
    }

    [Fact]
    public void SensitivityFlagIsSetAgreedAndSaved()
    {
        _session.Run("settings.playerdata.desiredsensitivityflag -sensitivity Explicit");
        PlayerData playerData = _session.Get<PlayerDataModel>().playerData;
        Assert.Equal(PlayerSensitivityFlag.Explicit, playerData.desiredSensitivityFlag);
        // Setting the flag also records the current agreement version alongside it.
        Assert.Equal(PlayerAgreements.kCurrentPlayerSensitivityFlagVersion, playerData.playerAgreements.playerSensitivityFlagVersion);
        // The enum is saved by name in quotes, not as a number.
        Assert.Contains("\"desiredSensitivityFlag\": \"Explicit\"", File.ReadAllText(Path.Combine(_session.dataPath, PlayerDataModel.kFileName)));
    }

    [Fact]
    public void EntitlementStatusOfPackAndLevel()
    {
        ((EntitlementModel)_session.Get<IEntitlementModel>()).MarkOwnedInTest("FirstLight");
        // Pack and level status are reported separately, so a level marked owned leaves its pack
        // 'NotOwned'.
        string output = _session.Run("entitlements.getstatus -packId OstVol1 -levelId FirstLight");
        Assert.Contains("Entitlement status of pack 'OstVol1' is 'NotOwned'", output);
        Assert.Contains("Entitlement status of level 'FirstLight' is 'Owned'", output);
    }

    [Fact]
    public void PacksAndTheLevelsOfAPackAreListed()
    {
        Assert.Contains("pack named Sample Volume 2 has id: OstVol2", _session.Run("songs.getpacks"));
        Assert.Contains("song named Low Tide has level id: LowTide", _session.Run("songs.getlevels -packId OstVol2"));
    }

    [Fact]
    public void RunFilesAreWrittenForAPackAndRunForAnEnvironment()
    {
        _session.Run("commands.makerunpackfile -packId OstVol2 -filePath pack.txt -maxNumberOfLevels 1");
        // With -maxNumberOfLevels 1, one songs.run line for the pack's first level is written,
        // followed by a stop line. The trailing space after "Standard" is part of the exact line.
        Assert.Equal(new[] { "songs.run GlassCity -difficulty Hard -characteristic Standard ", "songs.run stop -wait" },
            File.ReadAllLines(Path.Combine(_session.dataPath, "pack.txt")));
        // The same command with the pack id and file path given by position.
        _session.Run("commands.makerunpackfile OstVol2 positional.txt");
        Assert.True(File.Exists(Path.Combine(_session.dataPath, "positional.txt")));

        // With -exec true the written file is run at once, and each of its lines is echoed with ">
        // ".
        string output = _session.Run("commands.makerunenvfile -envId default -filePath env.txt -exec true");
        Assert.Contains("> songs.run FirstLight -difficulty Hard -characteristic Standard", output);
        Assert.Contains("> songs.run LowTide -difficulty Hard -characteristic Standard", output);
        Assert.Contains("RunSong: Stopping playlist", output);
    }

    [Fact]
    public void SongsAreRunQueuedSkippedAndStopped()
    {
        var entitlements = (EntitlementModel)_session.Get<IEntitlementModel>();
        entitlements.MarkOwnedInTest("FirstLight");
        entitlements.MarkOwnedInTest("LowTide");
        // An unknown id gives a message and starts nothing.
        Assert.Contains("RunSong: Could not find song missing", _session.Run("songs.run missing"));
        Assert.Contains("RunSong: Starting song FirstLight Hard Standard", _session.Run("songs.run -songId FirstLight"));
        // The lowercase id still resolves to LowTide, and because a song is already running it is
        // queued. Its play duration of 0.3 seconds lets it end by itself.
        Assert.Contains("RunSong: Enqueuing song LowTide", _session.Run("songs.run lowtide -playDurationSec 0.3"));
        // Skipping stops the current song, FirstLight, so the queued LowTide can begin.
        Assert.Contains("SongRunningHelper: stopped FirstLight", _session.Run("songs.run skip"));

        // -wait keeps the terminal busy until the queued song finishes, after which nothing is
        // running.
        string output = _session.Run("songs.run stop -wait");
        Assert.Contains("SongRunningHelper: finished LowTide", output);
        Assert.False(_session.Get<SongRunningHelper>().SongsRunning);
    }

    [Fact]
    public void SongIsScreenshottedAndStopped()
    {
        ((EntitlementModel)_session.Get<IEntitlementModel>()).MarkOwnedInTest("LowTide");
        // Times are a comma list and may be negative; -wait holds the terminal until the run
        // finishes.
        string output = _session.Run("songs.screenshot -songId LowTide -screenshotTimes -1,1 -wait");
        Assert.Contains("screenshot of LowTide at -1s", output);
        Assert.Contains("screenshot of LowTide at 1s", output);
        Assert.Contains("ScreenshotLevelStarter: finished LowTide", output);

        // Without -wait the command returns while screenshotting goes on, so the flag is still
        // true.
        _session.Run("songs.screenshot -songId LowTide");
        Assert.True(_session.Get<ScreenshotLevelStarter>().Screenshotting);
        _session.Run("songs.screenshot stop");
        // After stop, frames are stepped for at most one second until screenshotting has ended.
        _session.RunFramesUntil(() => !_session.Get<ScreenshotLevelStarter>().Screenshotting, 1);
    }

    [Fact]
    public void CvarsAreListedReadAndSet()
    {
        Assert.Contains("time.scale", _session.Run("cvar.float"));
        // Named target and value; the next line reads the value back by position.
        _session.Run("cvar.float -target time.scale -value 0.5");
        Assert.Contains("time.scale = 0.5", _session.Run("cvar.float time.scale"));
        Assert.Contains("nope is not a valid cvar", _session.Run("cvar.bool nope true"));
    }

    [Fact]
    public void GameRestartsAndQuits()
    {
        string restart = _session.Run("game.restart");
        // Restarting applies the window settings before reporting the restart.
        Assert.Contains("Applying window settings", restart);
        Assert.Contains("Game restarted", restart);

        string quit = _session.Run("game.quit; help");
        Assert.True(UnityEngine.EngineLoop.quitRequested);
        // After game.quit, the help queued on the same line is never echoed, so commands behind
        // the quit are dropped.
        Assert.DoesNotContain("> help", quit);
    }
}
