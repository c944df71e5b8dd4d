using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Use this command to delay console commands coming after this command like to following example:
/// `delay -seconds 1; bsm.version; toggle.fps; delay; toggle.fps`
/// where "bsm.version" will be executed after 1 second, toggle.fps will happen after bsm.version finished (because it took the same amount of frames to finish)
/// and last 2 commands will happen sequentially. Note that to be able to put command after delay in the same command queue is potentially dangerous as inputs
/// to terminal can be executed multiple times (terminal lock is acquired from multiple threads)
/// </summary>
[UsedImplicitly]
public class DelayConsoleCommand : ConsoleCommandBase
{
    [Inject]
    private ICoroutineStarter _coroutineStarter;

    [Inject]
    private TerminalController _terminalController;

    private readonly OptionalArgument<float> _seconds = new OptionalArgument<float>("seconds", "How long the delay should take in seconds", 1);
    /// <summary>
    /// Two-party barrier. The task thread and the coroutine each signal once, so the task finishes
    /// only after the coroutine's wait ends.
    /// </summary>
    private readonly Barrier _barrier = new Barrier(2);
    public override string commandName => "delay";
    public override string description => "Delays the console commands called after this one. This command is mainly an example of how to implement commands that take more than one frame to complete";

    protected override Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // The wait runs as a coroutine on the main thread, while the returned task blocks a pool
        // thread on the barrier.
        Task<bool> waitForEndAndFinishTask = Task.Run(() =>
        {
            // Blocks a pool thread until the coroutine signals. If the coroutine never reaches its
            // signal, this thread waits forever.
            _barrier.SignalAndWait();
            messages.Add($"Delay console command thread finished. Current time: {DateTime.Now}".ToConsoleMessage(LogType.Log));
            return true;
        });
        // Started after the task, as a delay of 0 reaches its signal before the first yield.
        _coroutineStarter.StartCoroutine(CoroutineControlsCommandLifecycle());

        return waitForEndAndFinishTask;
    }

    private IEnumerator CoroutineControlsCommandLifecycle()
    {
        _terminalController.DisplayMessage($"Will delay by {_seconds.GetValueOrDefault()} seconds. Current time: {DateTime.Now}".ToConsoleMessage(LogType.Log));

        // Waits whole seconds one at a time to print progress, then waits the fractional
        // remainder. For example, 2.5 gives two 1-second waits and then 0.5.
        var wholeSeconds = Mathf.FloorToInt(_seconds.GetValueOrDefault());
        for (var i = 0; i < wholeSeconds; i++)
        {
            // Realtime waits ignore Time.timeScale, so the delay still passes while the game is
            // paused.
            yield return new WaitForSecondsRealtime(1);
            _terminalController.DisplayMessage("Delaying...".ToConsoleMessage(LogType.Log));
        }

        var timeDiff = _seconds.GetValueOrDefault() - wholeSeconds;
        if (timeDiff > 0)
        {
            yield return new WaitForSecondsRealtime(timeDiff);
        }

        // This is the second signal that releases the task. The coroutine's main thread is blocked
        // until the task thread has also arrived.
        _barrier.SignalAndWait();
    }
}
