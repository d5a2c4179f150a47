// Stands in for UnityEngine.MonoBehaviour (Invoke, CancelInvoke, StartCoroutine with `yield return null` steps), Coroutine and ScriptableObject.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _on;
        internal bool _started;

        internal bool Running => _on && !_dying && !gameObject._dying;

        private readonly Dictionary<string, int> _cancelledInvokes = new Dictionary<string, int>();

        public void Invoke(string methodName, float time)
        {
            var method = EngineLoop.FindMessage(GetType(), methodName);
            _cancelledInvokes.TryGetValue(methodName, out var cancelled);
            EngineLoop.Post(() =>
            {
                if (this && _cancelledInvokes.GetValueOrDefault(methodName) == cancelled)
                {
                    EngineLoop.Call(this, method);
                }
            }, time);
        }

        public void CancelInvoke(string methodName) => _cancelledInvokes[methodName] = _cancelledInvokes.GetValueOrDefault(methodName) + 1;

        /// <summary>
        /// Every yielded value, WaitForSeconds included, waits just one frame here, unlike Unity;
        /// the first step runs at once, and the routine ends for good once its object is inactive
        /// or destroyed.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            void Step()
            {
                if (this && gameObject.activeInHierarchy && routine.MoveNext())
                {
                    EngineLoop.Post(Step, 0f);
                }
            }

            Step();
            return new Coroutine();
        }

        internal void RefreshEnabled()
        {
            if (_destroyed)
            {
                return;
            }

            var active = gameObject.activeInHierarchy;
            if (active && !_awoken)
            {
                _awoken = true;
                EngineLoop.Send(this, "Awake");
            }

            var on = active && enabled;
            if (on != _on)
            {
                _on = on;
                EngineLoop.Send(this, on ? "OnEnable" : "OnDisable");
            }
        }
    }

    public sealed class Coroutine
    {
        internal Coroutine()
        {
        }
    }

    public class ScriptableObject : Object
    {
    }
}
