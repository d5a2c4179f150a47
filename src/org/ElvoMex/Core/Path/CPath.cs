/*
 * Runs a chain of timed steps that the owner advances by calling DoUpdate with elapsed seconds.
 * Wait, Action and the EasingPath extensions all append through Add and return the same path, so
 * calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace org.ElvoMex.Core.Path
{
    // Steps (waits, actions, tweens) run in order by DoUpdate; a loop path starts over after its last step.
    public class CPath
    {
        private readonly List<(float duration, Action<float> tick)> _steps = new();
        private readonly bool _loop;
        private int _index;
        private float _time;

        public CPath(bool loop = false)
        {
            _loop = loop;
        }

        public bool IsDone => !_loop && _index >= _steps.Count;

        public static CPath Create() => new CPath();
        public static CPath CreateLoop() => new CPath(true);

        public CPath Wait(float seconds) => Add(seconds, null);
        public CPath Action(System.Action action) => Add(0f, _ => action());

        // tick gets the step's progress 0..1 every update, and 1 once when the step ends.
        internal CPath Add(float duration, Action<float> tick)
        {
            _steps.Add((duration, tick));
            return this;
        }

        /// <summary>
        /// Leftover time carries into the next step, so one long frame can finish several: with
        /// Wait(1) then Action(a), DoUpdate(1.5) ends the wait with 0.5 s left and runs a in the
        /// same call.
        /// </summary>
        public void DoUpdate(float deltaTime)
        {
            while (_index < _steps.Count)
            {
                var (duration, tick) = _steps[_index];
                _time += deltaTime;
                // A zero-duration step never takes this branch, so the division never sees zero.
                if (_time < duration)
                {
                    tick?.Invoke(_time / duration);
                    return;
                }

                deltaTime = _time - duration;
                _time = 0f;
                _index++;
                tick?.Invoke(1f);
                if (_loop && _index >= _steps.Count)
                {
                    _index = 0;
                    // Returning after a wrap limits a loop to one cycle per call, which also keeps
                    // a loop of zero-duration steps from spinning forever.
                    return;
                }
            }
        }

        public void StopPath() => Clear();

        public void Clear()
        {
            _steps.Clear();
            _index = 0;
            _time = 0f;
        }
    }
}
