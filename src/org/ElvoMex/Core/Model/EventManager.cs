/*
 * Lets code bind typed callbacks to string event names and fire them by name with loosely typed
 * arguments. Each Bind stores the caller's delegate beside a wrapper that unpacks Invoke's
 * object[] into typed parameters, and UnBind finds entries by that stored delegate. Bind, UnBind
 * and Invoke share one dictionary guarded by a lock on itself.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    // Named events; handlers of 0-2 typed arguments. Thread-safe binding, handlers run on the invoking thread.
    public class EventManager
    {
        /// <summary>
        /// The stored delegate is kept only so Remove can find the entry; Invoke calls the wrapper.
        /// </summary>
        private readonly Dictionary<string, List<(Delegate handler, Action<object[]> call)>> _handlers = new();

        public void Bind(string eventName, Action handler) => Add(eventName, handler, _ => handler());
        public void Bind<T>(string eventName, Action<T> handler) => Add(eventName, handler, a => handler(Arg<T>(a, 0)));
        public void Bind<T1, T2>(string eventName, Action<T1, T2> handler) => Add(eventName, handler, a => handler(Arg<T1>(a, 0), Arg<T2>(a, 1)));

        public void UnBind(string eventName, Action handler) => Remove(eventName, handler);
        public void UnBind<T>(string eventName, Action<T> handler) => Remove(eventName, handler);
        public void UnBind<T1, T2>(string eventName, Action<T1, T2> handler) => Remove(eventName, handler);

        public void Invoke(string eventName, params object[] args)
        {
            (Delegate handler, Action<object[]> call)[] handlers;
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    return;
                }

                // Copying under the lock lets handlers bind or unbind during Invoke without
                // changing the array being walked.
                handlers = list.ToArray();
            }

            foreach (var h in handlers)
            {
                try
                {
                    h.call(args);
                }
                catch (Exception e)
                {
                    // A throwing handler is logged and the remaining handlers still run.
                    Log.Error(e);
                }
            }
        }

        private void Add(string eventName, Delegate handler, Action<object[]> call)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    _handlers[eventName] = list = new();
                }

                list.Add((handler, call));
            }
        }

        private void Remove(string eventName, Delegate handler)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(eventName, out var list))
                {
                    // Only the first equal delegate is removed, so a handler bound twice needs two
                    // UnBinds; an emptied list stays in the dictionary.
                    var index = list.FindIndex(h => h.handler.Equals(handler));
                    if (index >= 0)
                    {
                        list.RemoveAt(index);
                    }
                }
            }
        }

        private static T Arg<T>(object[] args, int index)
        {
            // A missing or null argument gives default(T); a wrong type throws
            // InvalidCastException, e.g. an int passed to an Action<long> handler, and Invoke logs
            // it.
            return args.Length > index && args[index] != null ? (T)args[index] : default;
        }
    }
}
