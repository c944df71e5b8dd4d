// Stand-in for the game that hosts the console: coroutine starting, the restart transition and a small
// array helper.
using System;
using System.Collections;
using UnityEngine;
using Zenject;

public interface ICoroutineStarter
{
    Coroutine StartCoroutine(IEnumerator routine);
}

public class CoroutineStarter : MonoBehaviour, ICoroutineStarter
{
}

public class MenuTransitionsHelper
{
    private readonly SettingsManager _settingsManager;
    private readonly SettingsApplicatorSO _settingsApplicator;
    private readonly DiContainer _container;

    public MenuTransitionsHelper(SettingsManager settingsManager, SettingsApplicatorSO settingsApplicator, DiContainer container)
    {
        _settingsManager = settingsManager;
        _settingsApplicator = settingsApplicator;
        _container = container;
    }

    /// <summary>
    /// Re-applies the current settings, then hands the container to the callback.
    /// </summary>
    public void RestartGame(Action<DiContainer> finishCallback)
    {
        Debug.Log("Restarting the game");
        _settingsApplicator.ApplyGameSettings(ref _settingsManager.settings);
        _settingsApplicator.ApplyGraphicSettings(ref _settingsManager.settings, SceneType.Menu);
        _settingsApplicator.ApplyWindowSettings(ref _settingsManager.settings.window);
        finishCallback(_container);
    }
}

public static class ArrayExtensions
{
    public static int FindIndex<T>(this T[] array, Predicate<T> match)
    {
        return Array.FindIndex(array, match);
    }
}
