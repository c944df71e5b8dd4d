/*
 * Takes part in Zenject's initialize and dispose lifecycle through IInitializable and IDisposable.
 */
using System;
using Zenject;

public class AdbCommandReceiver : IInitializable, IDisposable
{
    public void Initialize()
    {
    }

    public void Dispose()
    {
    }
}
