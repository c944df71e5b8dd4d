// Stand-in for the game engine (UnityEngine): only the members that the console and the game stand-in call.
// Coroutines are stepped once a frame by EngineLoop, which also owns the main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        private static void Write(LogType type, object message)
        {
            Console.Out.WriteLine($"[{type}] {message}");
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeveloperConsole");
                }

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            EngineLoop.quitRequested = true;
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float value) => (int)Math.Floor(value);
    }

    public static class Screen
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct Vector2Int
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// A yield instruction that the frame loop steps as a nested enumerator until keepWaiting turns false.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly float _seconds;
        public WaitForSecondsRealtime(float seconds) => _seconds = seconds;
        public override bool keepWaiting => _stopwatch.Elapsed.TotalSeconds < _seconds;
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();

        internal Coroutine(IEnumerator routine) => _stack.Push(routine);

        /// <summary>
        /// Runs up to the next yield. A yielded enumerator is stepped from the next frame on, its
        /// caller resuming in the frame it ends. Returns false once the routine has ended.
        /// </summary>
        internal bool Step()
        {
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }

                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                }

                return true;
            }

            return false;
        }
    }

    public class MonoBehaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.Step())
            {
                EngineLoop.coroutines.Add(coroutine);
            }

            return coroutine;
        }
    }

    /// <summary>
    /// The engine's player loop: each frame runs the callbacks posted to the main thread, then steps
    /// every live coroutine once.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static MainThreadContext _context;
        public static bool quitRequested { get; internal set; }

        /// <summary>
        /// Makes the calling thread the main thread, with a fresh frame loop.
        /// </summary>
        public static void Start()
        {
            coroutines.Clear();
            quitRequested = false;
            _context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public static void RunFrame()
        {
            _context.RunPosted();
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (_posted)
                {
                    _posted.Enqueue((callback, state));
                }
            }

            public void RunPosted()
            {
                while (true)
                {
                    (SendOrPostCallback callback, object state) item;
                    lock (_posted)
                    {
                        if (!_posted.TryDequeue(out item))
                        {
                            return;
                        }
                    }

                    item.callback(item.state);
                }
            }
        }
    }
}
