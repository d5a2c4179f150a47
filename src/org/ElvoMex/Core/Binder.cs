/*
 * Component base that ties event handlers to the object's lifetime: subclasses bind in BindOnStart
 * through AutoBind, each binding records its matching unbind, and all of them run on destroy.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core
{
    public class Binder : MonoBehaviourTool
    {
        private readonly List<Action> _unbinds = new();

        public Binder()
        {
            AddStart(BindOnStart);
            AddDestroy(UnBindAll);
        }

        protected virtual void BindOnStart()
        {
        }

        protected void AutoBind(string eventName, Action handler)
        {
            // The event manager is captured now, so the unbind goes to the same manager even if
            // Model returns another one later.
            var events = Model.EventManager;
            events.Bind(eventName, handler);
            _unbinds.Add(() => events.UnBind(eventName, handler));
        }

        protected void AutoBind<T>(string eventName, Action<T> handler)
        {
            var events = Model.EventManager;
            events.Bind(eventName, handler);
            _unbinds.Add(() => events.UnBind(eventName, handler));
        }

        private void UnBindAll()
        {
            _unbinds.ForEach(unbind => unbind());
            _unbinds.Clear();
        }
    }
}
