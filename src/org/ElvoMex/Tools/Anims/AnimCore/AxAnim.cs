/*
 * Base for timed animations: subclasses apply the 0..1 value in SetValues, Play restarts at 0, and
 * Stop freezes at the last value.
 */
using UnityEngine;

namespace org.ElvoMex.Tools.Anims.AnimCore
{
    // Plays 0..1 over Time seconds, driven by the engine's Update.
    public class AxAnim : MonoBehaviour
    {
        [SerializeField] private float _time = 0.5f;
        /// <summary>
        /// Negative means stopped; Update does nothing then.
        /// </summary>
        private float _elapsed = -1f;

        public float Time => _time;

        public void Play()
        {
            _elapsed = 0f;
            SetValues(0f);
        }

        public void Stop()
        {
            _elapsed = -1f;
        }

        public void ResetThis()
        {
            Stop();
            SetValues(0f);
        }

        protected virtual void SetValues(float f)
        {
        }

        private void Update()
        {
            if (_elapsed < 0f)
            {
                return;
            }

            _elapsed += UnityEngine.Time.deltaTime;
            // With Time 0.5 and 0.2 s frames, the values are 0.4, 0.8, then 1, which also stops
            // it; a Time of 0 or less jumps straight to 1.
            var f = _time > 0f ? Mathf.Min(1f, _elapsed / _time) : 1f;
            if (f >= 1f)
            {
                Stop();
            }

            SetValues(f);
        }
    }
}
