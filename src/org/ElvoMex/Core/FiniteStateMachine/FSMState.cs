/*
 * Base of FSM states. Each holds enter and exit actions, timers and its own event bindings, all
 * driven by its FSM. Enter resets every timer and runs the enter actions in order, and DoUpdate
 * advances the timers; both stop once the FSM has moved to another state, so a Change made inside
 * an action ends the rest of that pass.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Model;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    public abstract class FSMState
    {
        private readonly List<Action> _enter = new();
        private readonly List<Action> _exit = new();
        private readonly List<ActionTimer> _timers = new();

        public abstract string StateName { get; }
        public FSM Parent { get; internal set; }
        /// <summary>
        /// Defaults to the shared Settings.Model; SInit and AStatePlayerBase override it.
        /// </summary>
        protected virtual DynamicModel Model => Settings.Model;
        /// <summary>
        /// Events bound here arrive only while this state is current, since FSM.Invoke targets only
        /// the current state.
        /// </summary>
        internal EventManager Events { get; } = new EventManager();

        protected void AddEnter(Action action) => _enter.Add(action);

        protected void AddExit(Action action = null)
        {
            if (action != null)
            {
                _exit.Add(action);
            }
        }

        protected void AddOne(Action action, float delay) => _timers.Add(new ActionTimer(action, delay));

        /// <summary>
        /// With the defaults, the action runs on the first update and then every 0.1 seconds.
        /// </summary>
        protected void AddLoop(Action action, float interval = 0.1f, float delay = 0f)
        {
            _timers.Add(new ActionTimer(action, delay, interval));
        }

        protected void Bind(string eventName, Action handler) => Events.Bind(eventName, handler);
        protected void Bind<T>(string eventName, Action<T> handler) => Events.Bind(eventName, handler);
        protected void Bind<T1, T2>(string eventName, Action<T1, T2> handler) => Events.Bind(eventName, handler);

        internal void Enter()
        {
            _timers.ForEach(t => t.Reset());
            for (var i = 0; i < _enter.Count && Parent.IsCurrent(this); i++)
            {
                _enter[i]();
            }
        }

        internal void Exit()
        {
            // Every exit action runs, with no current-state check.
            _exit.ForEach(a => a());
        }

        internal void DoUpdate(float deltaTime)
        {
            for (var i = 0; i < _timers.Count && Parent.IsCurrent(this); i++)
            {
                _timers[i].Update(deltaTime);
            }
        }
    }
}
