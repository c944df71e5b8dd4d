using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as the host starts it, with its own persistent data folder and the console output
/// captured. Run hands a typed line to the terminal and steps frames until the terminal is idle.
/// </summary>
public sealed class ConsoleSession
{
    public readonly DiContainer container;
    public readonly TerminalController terminal;
    public readonly string dataPath = Path.Combine(Path.GetTempPath(), "console-tests-" + Guid.NewGuid().ToString("N"));
    private readonly StringWriter _output = new StringWriter();

    public ConsoleSession()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        Console.SetOut(_output);
        container = GameHost.Boot();
        terminal = container.Resolve<TerminalController>();
    }

    public T Get<T>() => container.Resolve<T>();

    public string Run(string line, double timeoutSeconds = 20)
    {
        int start = _output.ToString().Length;
        terminal.QueueNewInput(line);
        RunFramesUntil(() => terminal.isIdle, timeoutSeconds);
        return _output.ToString().Substring(start);
    }

    public void RunFramesUntil(Func<bool> done, double timeoutSeconds = 20)
    {
        var stopwatch = Stopwatch.StartNew();
        do
        {
            EngineLoop.RunFrame();
            System.Threading.Thread.Sleep(5);
            Assert.True(stopwatch.Elapsed.TotalSeconds < timeoutSeconds, "timed out; output so far:\n" + _output);
        } while (!done());
    }
}
