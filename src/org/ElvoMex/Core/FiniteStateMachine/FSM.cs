/*
 * State machine of named states with one current state. Change exits the current state, makes the
 * next one current and then enters it. Events and updates reach only the current state.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.FiniteStateMachine
{
    public class FSM
    {
        private readonly Dictionary<string, FSMState> _states = new();
        private FSMState _current;

        public string Name { get; set; }
        public string CurrentStateName => _current?.StateName;

        public void Add(FSMState state)
        {
            state.Parent = this;
            // A second state with the same name replaces the first.
            _states[state.StateName] = state;
        }

        public void Start(string stateName)
        {
            Change(stateName);
        }

        public void Change(string stateName, bool byUser = true)
        {
            // An unknown name throws here, before the current state is exited.
            var next = _states[stateName];
            _current?.Exit();
            // Set before Enter because enter actions and timers run only while IsCurrent is true
            // for the state.
            _current = next;
            next.Enter();
        }

        public void Invoke(string eventName, params object[] args)
        {
            _current?.Events.Invoke(eventName, args);
        }

        public void DoUpdate(float deltaTime)
        {
            _current?.DoUpdate(deltaTime);
        }

        internal bool IsCurrent(FSMState state) => _current == state;
    }
}
