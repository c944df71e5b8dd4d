/*
 * Checks the terminal's parsing and queue rules through a fresh ConsoleSession per test. Each
 * check types a line and inspects the output or the resolved game state, or calls Autocomplete
 * directly on the session's terminal.
 */
using Xunit;

/// <summary>
/// The rules that the jobs rest on: argument parsing, the command queue, autocomplete and error paths.
/// </summary>
public class TerminalRuleTests
{
    private readonly ConsoleSession _session = new ConsoleSession();

    [Fact]
    public void NamedAndPositionalArgumentsAndTheImpliedBoolFlag()
    {
        // A positional target combined with a named -value.
        Assert.Contains("physics.iterations = 4", _session.Run("cvar.int physics.iterations -value 4"));
        // A bool argument given without a value counts as true.
        _session.Run("settings.fpscounter.enable -enable");
        Assert.True(_session.Get<SettingsManager>().settings.performanceTools.showFps);
    }

    [Fact]
    public void MissingUnknownAndUnparsableArgumentsAreRefused()
    {
        // Each missing argument is listed on its own tab-indented line.
        Assert.Contains("The following arguments are missing:\n\t-packId", _session.Run("songs.getlevels"));
        Assert.Contains("Unknown argument -bogus.", _session.Run("help -bogus x"));
        Assert.Contains("Could not parse sensitivity with value 7", _session.Run("settings.playerdata.desiredsensitivityflag -sensitivity 7"));
        // The unparsable value changed nothing, so the flag is still Safe.
        Assert.Equal(PlayerSensitivityFlag.Safe, _session.Get<PlayerDataModel>().playerData.desiredSensitivityFlag);
    }

    [Fact]
    public void UnknownAndThrowingCommandsReportAnError()
    {
        Assert.Contains("[Error] Unknown command 'nope'", _session.Run("nope"));
        // A folder at the player data file's path makes saving fail. The terminal then reports an
        // error that quotes the full command.
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_session.dataPath, PlayerDataModel.kFileName));
        Assert.Contains("[Error] Command 'settings.playerdata.playeroptions -setting playerHeight -value 1.8 -apply true' failed",
            _session.Run("settings.playerdata.playeroptions -setting playerHeight -value 1.8 -apply true"));
    }

    [Fact]
    public void CommandsOnOneLineRunInOrder()
    {
        // The commands of one line run in the order typed, even when they touch the same cvar.
        string output = _session.Run("cvar.int render.maxLights 5; cvar.bool; cvar.int render.maxLights 6");
        Assert.True(output.IndexOf("render.maxLights = 5") < output.IndexOf("Available bool cvars"));
        Assert.True(output.IndexOf("Available bool cvars") < output.IndexOf("render.maxLights = 6"));
    }

    [Fact]
    public void DelayOfZeroDoesNotHang()
    {
        // The short timeout makes a zero delay that never ends fail within 5 seconds.
        Assert.Contains("Available bool cvars", _session.Run("delay -seconds 0; cvar.bool", 5));
    }

    [Fact]
    public void AutocompleteOfNamesArgumentNamesAndValues()
    {
        // Names are completed only up to the next dot, so every settings command gives the one
        // match "settings.".
        Assert.Equal(new[] { "settings." }, _session.terminal.Autocomplete("se").matches);
        // Only the command after the last semicolon is completed.
        Assert.Equal(new[] { "songs.getpacks", "songs.getlevels" }, _session.terminal.Autocomplete("help; songs.get").matches);
        AutocompleteResult argumentName = _session.terminal.Autocomplete("songs.run -diff");
        Assert.Equal(new[] { "difficulty" }, argumentName.matches);
        // The user wrote 4 characters, the "diff" of "-diff", with the dash not counted.
        Assert.Equal(4, argumentName.userWrittenCount);
        // Argument values match the typed prefix regardless of case.
        Assert.Equal(new[] { "Expert", "ExpertPlus" }, _session.terminal.Autocomplete("songs.run -difficulty ex").matches);
        Assert.False(_session.terminal.Autocomplete("zz").isValid);
    }

    [Fact]
    public void GameSettingRefusesUnknownKeyAndBadValue()
    {
        Assert.Contains("Setting with name \"nope\" not found!", _session.Run("settings.game -setting nope"));
        Assert.Contains("\"abc\" can't be saved into \"audio.volume\"", _session.Run("settings.game -setting audio.volume -value abc"));
        Assert.Contains("Could not find \"nope\"", _session.Run("settings.game -setting nope -value 1"));
        // The settings struct starts with a volume of 0, and none of the refused lines changed it.
        Assert.Equal(0f, _session.Get<SettingsManager>().settings.audio.volume);
    }
}
