/*
 * Counts frame time down to an action's next run; FSMState resets its timers on enter and updates
 * them only while the state is current.
 */
using System;

namespace org.ElvoMex.Core.Internal
{
    // Runs an action once after a delay, or every interval after it (interval > 0); at most once per update.
    internal class ActionTimer
    {
        private readonly Action _action;
        private readonly float _delay;
        private readonly float _interval;
        private float _left;

        public bool Done { get; private set; }

        public ActionTimer(Action action, float delay, float interval = 0f)
        {
            _action = action;
            _delay = delay;
            _interval = interval;
            Reset();
        }

        public void Reset()
        {
            _left = _delay;
            Done = false;
        }

        public void Update(float deltaTime)
        {
            if (Done)
            {
                return;
            }

            // With delay 0, interval 0.5 and 0.2-second frames, the first update fires and leaves
            // 0.3, the second waits, and the third fires and leaves 0.4.
            _left -= deltaTime;
            if (_left > 0)
            {
                return;
            }

            Done = _interval <= 0;
            // A 2-second frame still fires only once and leaves 0, so the next update fires again;
            // the other missed runs are dropped.
            _left = Math.Max(0f, _left + _interval);
            _action();
        }
    }
}
