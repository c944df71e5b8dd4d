// Stand-in for the game's start-up (the engine and the game would do this): binds the game stand-ins into
// the DI container, registers a few cvars, creates and initializes the console's TerminalController, then
// runs the frame loop, handing each line typed on standard input to the terminal. A line ending in a Tab
// asks for autocomplete and prints the matches.
using System;
using System.Collections.Concurrent;
using System.Threading;
using BGLib.FileStorage;
using UnityEngine;
using Zenject;

public static class GameHost
{
    /// <summary>
    /// Starts a fresh frame loop on the calling thread and builds the container with the game stand-ins
    /// and an initialized TerminalController.
    /// </summary>
    public static DiContainer Boot()
    {
        EngineLoop.Start();
        var container = new DiContainer();
        var coroutineStarter = new CoroutineStarter();
        var fileStorage = new LocalFileStorage();
        var settingsManager = new SettingsManager();
        var settingsApplicator = new SettingsApplicatorSO();
        var entitlementModel = new EntitlementModel();
        var beatmapLevelsModel = new BeatmapLevelsModel(entitlementModel);
        container.BindInstance<ICoroutineStarter>(coroutineStarter);
        container.BindInstance<IFileStorage>(fileStorage);
        container.BindInstance(settingsManager);
        container.BindInstance(settingsApplicator);
        container.BindInstance<IEntitlementModel>(entitlementModel);
        container.BindInstance(beatmapLevelsModel);
        container.BindInstance(new PlayerDataModel(fileStorage));
        container.BindInstance(new SongRunningHelper(beatmapLevelsModel, coroutineStarter));
        container.BindInstance(new ScreenshotLevelStarter(beatmapLevelsModel, coroutineStarter));
        container.BindInstance(new MenuTransitionsHelper(settingsManager, settingsApplicator, container));

        Cvar<bool>.Register("debug.drawColliders", false);
        Cvar<bool>.Register("audio.mute", false);
        Cvar<int>.Register("render.maxLights", 8);
        Cvar<int>.Register("physics.iterations", 6);
        Cvar<float>.Register("camera.shake", 1f);
        Cvar<float>.Register("time.scale", 1f);

        var terminal = container.Instantiate<TerminalController>();
        container.BindInstance(terminal);
        terminal.Initialize();
        return container;
    }

    public static void Main()
    {
        TerminalController terminal = Boot().Resolve<TerminalController>();
        var lines = new ConcurrentQueue<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
        }) { IsBackground = true };
        reader.Start();

        while (!EngineLoop.quitRequested && (reader.IsAlive || !lines.IsEmpty || !terminal.isIdle))
        {
            while (lines.TryDequeue(out string line))
            {
                if (line.EndsWith("\t"))
                {
                    AutocompleteResult result = terminal.Autocomplete(line.TrimEnd('\t'));
                    Console.WriteLine(result.isValid ? "Autocomplete: " + string.Join("  ", result.matches) : "Autocomplete: no matches");
                }
                else
                {
                    terminal.QueueNewInput(line);
                }
            }

            EngineLoop.RunFrame();
            Thread.Sleep(10);
        }
    }
}
