/*
 * Lets subclasses register callbacks for Unity's lifecycle messages instead of overriding them,
 * and drives timers and CPath sequences from a single Update. Callbacks in each list run in
 * registration order when Unity sends the matching message, so an Awake callback registered after
 * Awake has arrived never runs. Each frame, Update runs update callbacks, then timers, then the
 * current Path, then the paths from CreateNewPath, and drops timers and tracked paths that report
 * finished.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace org.ElvoMex.Core
{
    public class MonoBehaviourTool : MonoBehaviour
    {
        private readonly List<Action> _awake = new();
        private readonly List<Action> _start = new();
        private readonly List<Action> _enable = new();
        private readonly List<Action> _disable = new();
        private readonly List<Action> _update = new();
        private readonly List<Action> _destroy = new();
        private readonly List<ActionTimer> _timers = new();
        private readonly List<CPath> _paths = new();
        private CPath _path;

        protected DynamicModel Model => Settings.Model;

        protected CPath Path
        {
            get => _path;
            set
            {
                // Assigning a different path stops the old one, which clears its steps;
                // reassigning the same path leaves it running.
                if (_path != value)
                {
                    _path?.StopPath();
                }

                _path = value;
            }
        }

        protected void AddAwake(Action action) => _awake.Add(action);
        protected void AddStart(Action action) => _start.Add(action);
        protected void AddEnable(Action action) => _enable.Add(action);
        protected void AddDisable(Action action) => _disable.Add(action);
        protected void AddUpdate(Action action) => _update.Add(action);
        protected void AddDestroy(Action action) => _destroy.Add(action);

        protected void AddLoop(Action action, float interval, float delay = 0f, string name = null)
        {
            _timers.Add(new ActionTimer(action, delay, interval));
        }

        protected void AddOne(Action action, float delay)
        {
            _timers.Add(new ActionTimer(action, delay));
        }

        protected CPath CreateNewPath(bool loop)
        {
            var path = new CPath(loop);
            // Tracked paths are updated every frame until IsDone; a loop path never reports done,
            // so it stays in the list.
            _paths.Add(path);
            return path;
        }

        private void Awake() => Run(_awake);
        private void Start() => Run(_start);
        private void OnEnable() => Run(_enable);
        private void OnDisable() => Run(_disable);
        private void OnDestroy() => Run(_destroy);

        private void Update()
        {
            var deltaTime = Time.deltaTime;
            Run(_update);
            // Count is re-read on each pass, so a timer added by a running action is updated in
            // the same frame.
            for (var i = 0; i < _timers.Count; i++)
            {
                _timers[i].Update(deltaTime);
            }

            // Finished timers are removed only after the loop, so indices stay valid while
            // updating.
            _timers.RemoveAll(t => t.Done);
            _path?.DoUpdate(deltaTime);
            for (var i = 0; i < _paths.Count; i++)
            {
                _paths[i].DoUpdate(deltaTime);
            }

            _paths.RemoveAll(p => p.IsDone);
        }

        private static void Run(List<Action> actions)
        {
            for (var i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
    }
}
