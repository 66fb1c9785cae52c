/*
 * Stands in for the Unity engine's player loop. Engine keeps every GameObject, loads a scene so
 * that all of its objects exist before any wakes, and runs frames of a fixed length: Start, then
 * Update, then the engine's own components, coroutines, awaitables and posted async
 * continuations, and last the destruction of objects passed to Destroy. Exceptions thrown by
 * scripts are logged and the loop goes on, as in Unity. Time, Application, Debug, coroutines and
 * Awaitable live here too.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop and object lifecycle. This type has no counterpart in Unity, whose player
    /// does this work.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Game time that every frame advances, in seconds.
        /// </summary>
        public const float FrameTime = 0.02f;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Awaitable> _awaitables = new List<Awaitable>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly UnitySynchronizationContext _context = new UnitySynchronizationContext();
        private static bool _loading;
        private static int _frame;

        /// <summary>
        /// Set by Application.Quit; the frame loop's owner stops when it sees it.
        /// </summary>
        internal static bool QuitRequested { get; set; }

        /// <summary>
        /// Raised after everything else in a frame.
        /// </summary>
        internal static event Action EndOfFrame;

        #region Scene
        /// <summary>
        /// Unloads the current scene, then builds a new one with build. Objects created during
        /// build wake only afterwards, each with Awake and OnEnable, before any Start.
        /// </summary>
        public static void LoadScene(Action build)
        {
            Unload();
            SynchronizationContext.SetSynchronizationContext(_context);
            _loading = true;
            try
            {
                build();
            }
            finally
            {
                _loading = false;
            }

            foreach (GameObject gameObject in _objects.ToArray())
            {
                if (gameObject.transform.parent is null)
                {
                    Activate(gameObject);
                }
            }
        }

        /// <summary>
        /// Destroys every object, as closing the scene does, and resets the clock.
        /// </summary>
        public static void Unload()
        {
            foreach (GameObject gameObject in _objects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transform.parent is null)
                {
                    DestroyNow(gameObject);
                }
            }

            _objects.Clear();
            _coroutines.Clear();
            _awaitables.Clear();
            _pendingDestroy.Clear();
            _context.Clear();
            _frame = 0;
            Time.time = 0;
            QuitRequested = false;
            EndOfFrame = null;
        }

        internal static void Register(GameObject gameObject) => _objects.Add(gameObject);

        /// <summary>
        /// Every component of type T on an active object, in creation order.
        /// </summary>
        internal static IEnumerable<T> FindAll<T>()
        {
            foreach (GameObject gameObject in _objects.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }

                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is T found && !component.destroyed)
                    {
                        yield return found;
                    }
                }
            }
        }
        #endregion

        #region Frame Loop
        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            _frame++;
            Time.time = (float)(_frame * (double)FrameTime);

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>(FindAll<MonoBehaviour>());
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.enabledNotified)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabledNotified && !behaviour.destroyed)
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (ITickable tickable in FindAll<ITickable>())
            {
                tickable.Tick(FrameTime);
            }

            RunCoroutines();

            foreach (Awaitable awaitable in _awaitables.ToArray())
            {
                if (awaitable.Poll())
                {
                    _awaitables.Remove(awaitable);
                }
            }

            _context.Run();

            foreach (Object obj in _pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }

            _pendingDestroy.Clear();
            EndOfFrame?.Invoke();
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Sends Awake once and OnEnable on each activation.
        /// </summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (_loading)
            {
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (!behaviour.enabledNotified && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enabledNotified = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Activate(GameObject gameObject)
        {
            if (_loading || !gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Wake(behaviour);
                }
            }

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        /// <summary>
        /// Sends OnDisable through an object that is about to leave the active hierarchy and stops
        /// its coroutines.
        /// </summary>
        internal static void Deactivate(GameObject gameObject)
        {
            if (_loading || !gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                }
            }

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        /// <summary>
        /// Stops an enabled script's coroutines and sends it OnDisable.
        /// </summary>
        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enabledNotified)
            {
                behaviour.enabledNotified = false;
                _coroutines.ForEach(coroutine => coroutine.done |= coroutine.owner == behaviour);
                Send(behaviour, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj == null)
            {
                return;
            }

            if (immediate)
            {
                DestroyNow(obj);
            }
            else if (!_pendingDestroy.Contains(obj))
            {
                _pendingDestroy.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                Deactivate(gameObject);
                DestroyHierarchy(gameObject);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                }

                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }

            obj.destroyed = true;
        }

        private static void DestroyHierarchy(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                DestroyHierarchy(child.gameObject);
            }

            foreach (Component component in gameObject.components.ToArray())
            {
                DestroyComponent(component);
            }

            gameObject.destroyed = true;
            _objects.Remove(gameObject);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                Send(behaviour, "OnDestroy");
            }

            component.destroyed = true;
        }

        /// <summary>
        /// Calls the script's message method of that name, if it has one, logging what it throws.
        /// </summary>
        private static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type declaring = type; method == null && declaring != typeof(MonoBehaviour); declaring = declaring.BaseType)
                {
                    method = declaring.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                _messages[(type, message)] = method;
            }

            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                coroutine.done |= coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy;
                bool ready = coroutine.lastFrame < _frame && Time.time >= coroutine.resumeTime && (coroutine.waitFor == null || coroutine.waitFor.done);
                if (!coroutine.done && ready)
                {
                    coroutine.waitFor = null;
                    Advance(coroutine);
                }
            }

            _coroutines.RemoveAll(coroutine => coroutine.done);
        }

        /// <summary>
        /// Runs the coroutine to its next yield. A yielded IEnumerator runs nested in it, a
        /// WaitForSeconds or Coroutine makes it wait, anything else waits one frame.
        /// </summary>
        private static void Advance(Coroutine coroutine)
        {
            coroutine.lastFrame = _frame;
            while (!coroutine.done)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    coroutine.done = true;
                    return;
                }

                if (!moved)
                {
                    coroutine.stack.Pop();
                    coroutine.done |= coroutine.stack.Count == 0;
                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        coroutine.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        coroutine.resumeTime = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        coroutine.waitFor = other;
                        return;
                    default:
                        return;
                }
            }
        }

        internal static void Track(Awaitable awaitable) => _awaitables.Add(awaitable);
        #endregion
    }

    /// <summary>
    /// An engine component that advances with the frame loop.
    /// </summary>
    internal interface ITickable
    {
        void Tick(float deltaTime);
    }

    /// <summary>
    /// A running coroutine, as StartCoroutine returns it.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeTime;
        internal Coroutine waitFor;
        internal bool done;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    /// <summary>
    /// Makes a coroutine wait for a span of game time.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// An awaitable wait that completes on the frame loop, or ends in OperationCanceledException
    /// once its token is cancelled.
    /// </summary>
    public sealed class Awaitable
    {
        private readonly float _endTime;
        private readonly CancellationToken _token;
        private Action _continuation;
        private bool _completed;
        private bool _canceled;

        private Awaitable(float endTime, CancellationToken token)
        {
            _endTime = endTime;
            _token = token;
        }

        public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default)
        {
            Awaitable awaitable = new Awaitable(Time.time + seconds, cancellationToken);
            Engine.Track(awaitable);
            return awaitable;
        }

        /// <summary>
        /// Completes the wait when it is due or cancelled, and resumes the awaiting code.
        /// </summary>
        internal bool Poll()
        {
            _canceled = _token.IsCancellationRequested;
            if (!_canceled && Time.time < _endTime)
            {
                return false;
            }

            _completed = true;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
            return true;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Awaitable _awaitable;

            internal Awaiter(Awaitable awaitable)
            {
                _awaitable = awaitable;
            }

            public bool IsCompleted => _awaitable._completed;

            public void OnCompleted(Action continuation) => _awaitable._continuation = continuation;

            public void GetResult()
            {
                if (_awaitable._canceled)
                {
                    throw new OperationCanceledException(_awaitable._token);
                }
            }
        }
    }

    /// <summary>
    /// Runs async continuations posted from the main loop on the main loop, once per frame.
    /// </summary>
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        internal void Run()
        {
            for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out var work); count--)
            {
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        internal void Clear() => _queue.Clear();
    }

    /// <summary>
    /// The game clock, advanced by the frame loop.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => Engine.FrameTime;
    }

    public static class Application
    {
        /// <summary>
        /// Ends the frame loop.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    /// <summary>
    /// Prints log messages to standard output as they come.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);

        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
    }
}
