// Stand-in API (not in Unity): the engine loop. It sends the message methods (found by reflection, as Unity does),
// advances Time, runs due Invokes, coroutine steps and the main-thread queue, and destroys objects at the end of a frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<(double Due, Action Action)> _posted = new List<(double, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        // Live game objects, in creation order (the stand-in renderer reads them).
        public static IReadOnlyList<GameObject> GameObjects => _gameObjects;

        // Runs `action` on the loop thread in the first frame at least `delay` seconds of Time.time later; callable from any thread.
        public static void Post(Action action, float delay)
        {
            lock (_posted)
            {
                _posted.Add((Time._time + delay, action));
            }
        }

        /// <summary>
        /// Sends only Start, Update and LateUpdate, with no FixedUpdate or physics step as Unity
        /// has; posted work runs between Update and LateUpdate, and objects destroyed during the
        /// frame go after LateUpdate.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time._time += deltaTime;
            var behaviours = _gameObjects.SelectMany(go => go._components).OfType<MonoBehaviour>().ToArray();
            foreach (var behaviour in behaviours.Where(b => b.Running && !b._started))
            {
                behaviour._started = true;
                Send(behaviour, "Start");
            }

            Each(behaviours, "Update");
            RunPosted();
            Each(behaviours, "LateUpdate");
            foreach (var obj in _toDestroy.ToArray())
            {
                DestroyNow(obj);
            }

            _toDestroy.Clear();
        }

        // Steps frames in real time (about 60 a second) while keepRunning() is true.
        public static void Run(Func<bool> keepRunning)
        {
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (keepRunning())
            {
                var now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                var wait = 1.0 / 60 - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
        }

        // Application quit: OnApplicationQuit, then every object is destroyed.
        public static void Quit()
        {
            foreach (var behaviour in _gameObjects.SelectMany(go => go._components).OfType<MonoBehaviour>().Where(b => b._awoken).ToArray())
            {
                Send(behaviour, "OnApplicationQuit");
            }

            foreach (var go in _gameObjects.Where(go => go.transform.parent == null).ToArray())
            {
                DestroyNow(go);
            }

            _toDestroy.Clear();
            lock (_posted)
            {
                _posted.Clear();
            }
        }

        internal static void DestroyLater(Object obj)
        {
            obj._dying = true;
            _toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform alone is silently ignored here, while Unity refuses it and
            // logs an error; a Transform goes only with its GameObject, which marks it destroyed
            // below.
            if (obj._destroyed || obj is Transform)
            {
                return;
            }

            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }

                foreach (var component in go._components.ToArray())
                {
                    DestroyNow(component);
                }

                go.transform.parent?._children.Remove(go.transform);
                go.transform._destroyed = true;
                _gameObjects.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour._on)
                    {
                        behaviour._on = false;
                        Send(behaviour, "OnDisable");
                    }

                    if (behaviour._awoken)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                }

                component.gameObject._components.Remove(component);
            }

            obj._destroyed = true;
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (_messages)
            {
                if (!_messages.TryGetValue((type, name), out var method))
                {
                    for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                    }

                    _messages[(type, name)] = method;
                }

                return method;
            }
        }

        internal static void Send(MonoBehaviour behaviour, string message) => Call(behaviour, FindMessage(behaviour.GetType(), message));

        internal static void Call(object target, MethodInfo method)
        {
            try
            {
                // The message's return value is dropped, so a Start declared as IEnumerator never
                // runs its body here, whereas Unity runs it as a coroutine; an exception is logged
                // and the frame goes on.
                method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private static void Each(MonoBehaviour[] behaviours, string message)
        {
            foreach (var behaviour in behaviours.Where(b => b._started && b.Running))
            {
                Send(behaviour, message);
            }
        }

        private static void RunPosted()
        {
            List<(double Due, Action Action)> due;
            lock (_posted)
            {
                due = _posted.Where(p => p.Due <= Time._time).OrderBy(p => p.Due).ToList();
                _posted.RemoveAll(p => p.Due <= Time._time);
            }

            foreach (var posted in due)
            {
                try
                {
                    posted.Action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
