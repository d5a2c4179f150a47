// Stands in for UnityEngine.MonoBehaviour (Invoke, StartCoroutine with `yield return null` steps), Coroutine and ScriptableObject.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _on;
        internal bool _started;

        internal bool Running => _on && !_dying && !gameObject._dying;

        public void Invoke(string methodName, float time)
        {
            var method = EngineLoop.FindMessage(GetType(), methodName);
            EngineLoop.Post(() =>
            {
                if (this)
                {
                    EngineLoop.Call(this, method);
                }
            }, time);
        }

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
