/*
 * Shows the main coefficient and publishes every value it reaches to the "MainKfView" model key.
 * In Play, each server state eases the value toward the new target over one tick. In hyper-speed,
 * an Update loop moves it along the curve 100 + 2.5 * t² so that it reaches the state's value by
 * the state's end time. The bet phase resets to 100 and hides the text, and the lose phase writes
 * the final value.
 */
using System;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketGame.Tools;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;

namespace RocketGame.UI.State
{
    public class MainKf : ARocketStateBehaviour
    {
        [SerializeField] private TMP_Text _tbKf;
        /// <summary>
        /// Digit width as a fraction of the font size, used for the TextMeshPro mspace tags in
        /// SetTextKf.
        /// </summary>
        [SerializeField] private float _mSpaceRate = 0.66f;
        [SerializeField] private AxAnim _changePosWithStatus;
        [SerializeField] private AxAnim _openKf;
        [SerializeField] private AxAnim _kfBackAnim;
        
        /// <summary>
        /// Easing length in seconds, taken from the "TickTime" model key in milliseconds (default
        /// 200, which gives 0.2 s).
        /// </summary>
        private float _tickTime = 0.1f;
        private bool _posChanged;
        
        /// <summary>
        /// The last target given to TickIntervals; a repeated target does not restart the easing.
        /// </summary>
        private long _currentTargetValue = 100;
        private long _currentValue = 100;
        
        private long CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                // RocketGrab reads this key to compute the cash-out amount, so every step of the
                // animation reaches it.
                Model.Set("MainKfView", value);
            }
        }

        #region Turbo

        private bool _turbo;
        private float _turboStartTime;
        private float _turboCurrentTime;
        private float _turboEndTime;
        private long _turboTargetKf;
        private float _turboRate;

        #endregion
        
        
        public MainKf()
        {
            AddAwake(AwakeThis);
            AddStart(StartInit);
            AddEnable(EnableThis);
            AddUpdate(UpdateThis);
        }

        protected void StartInit()
        {
            SetTextKf("");
            
            // Setting 0 here makes a first target of 100 still pass the equality check in
            // TickIntervals.
            _currentTargetValue = 0;
            
            AutoBind("OnTickTimeChanged", OnTickTimeChanged);
            AutoBind("OnHyperSpeedStateChanged", OnHyperSpeedStateChanged);
            AutoBind("OnNeedMainKfOffsetChanged", OnNeedMainKfOffsetChanged);
        }

        private void AwakeThis()
        {
            _changePosWithStatus.ResetThis();
        }

        private void EnableThis()
        {
            OnNeedMainKfOffsetChanged();
        }

        private void UpdateThis()
        {
            if (_turbo)
            {
                Path = null;
                
                // Elapsed real time is stretched by _turboRate, so curve time goes from the
                // current coefficient's time to the target's time within the state's remaining
                // time.
                var time = _turboCurrentTime + (Time.time - _turboCurrentTime) * _turboRate;
                
                // Values are held at or above 100. Reaching the target ends turbo and snaps to the
                // exact value.
                var kf = Math.Max((long)CalcKf(time, _turboStartTime), 100);
                
                if (kf >= _turboTargetKf)
                {
                    _turbo = false;
                    kf = _turboTargetKf;
                }
                
                CurrentValue = kf;
                SetTextKf(Text.Get("app.values.format.kf", new TextFormatValue(CurrentValue)));
            }
        }

        private void OnNeedMainKfOffsetChanged()
        {
            // The offset animation plays once per round. SetBetStatus clears _posChanged for the
            // next round.
            if (_posChanged || !Model.GetBool("NeedMainKfOffset")) return;
            _posChanged = true;
            _changePosWithStatus.Play();
        }

        public void OnTickTimeChanged()
        {
            _tickTime = Model.GetLong("TickTime", 200) / 1000f;
        }

        protected override void ApplyState(PPilotState state)
        {
            base.ApplyState(state);
            
            Model.Set("IsPlayState", state.GameState == PEventGameState.Play);
            
            // Tick easing is skipped in turbo, where UpdateThis drives the value.
            if (state.GameState == PEventGameState.Play && !state.IsTurbo)
            {
                TickIntervals((long)state.Value);
            }
        }

        protected override void SetBetStatus()
        {
            CurrentValue = 100;
            Path = null;
            
            SetTextKf("");
            _posChanged = false;

            _changePosWithStatus.ResetThis();
            _openKf.ResetThis();
            _kfBackAnim.ResetThis();
        }

        protected override void SetPlayStatus()
        {
            // The value is raised to at least 100, so the first text shown in Play reads 1.00x or
            // more.
            CurrentValue = Math.Max(CurrentValue, 100);
            SetTextKf(Text.Get("app.values.format.kf", new TextFormatValue(CurrentValue)));
            Model.Set("IsPlayState", true);
            _openKf.Play();
            _kfBackAnim.Play();
        }
        
        protected override void SetLoseStatus()
        {
            _turbo = false;

            // The final value is added as an action on the existing path, so it runs after the
            // steps that path has queued, or at once on a new path.
            Path ??= CPath.Create();
            Path.Action(() =>
            {
                SetTextKf(Text.Get("app.values.format.kf", new TextFormatValue((long)StateCurrent.Value)));
                CurrentValue = (long)StateCurrent.Value;
            });
        }

        private void TickIntervals(long targetValue)
        {
            if (_currentTargetValue == targetValue) return;
            _currentTargetValue = targetValue;
            
            var start = CurrentValue;
            
            // Eases from the shown value to the target over _tickTime and writes each step, held
            // at 100 or above.
            Path = EasingPath.EasingLinear(CPath.Create(), _tickTime, start, targetValue, f =>
            {
                CurrentValue = Math.Max((long)f, 100);
                SetTextKf(Text.Get("app.values.format.kf", new TextFormatValue(CurrentValue)));
            });
        }
        
        private void SetTextKf(string text)
        {
            // Empty text hides the label. In non-empty text, every digit run is monospaced but the
            // dot is left outside the tags. Example: "2.50x" at font size 40 with rate 0.66
            // becomes <mspace=26.4>2</mspace>.<mspace=26.4>50x</mspace>.
            var hasText = !string.IsNullOrEmpty(text);
            _tbKf.gameObject.SetActive(hasText);
            
            if (hasText)
            {
                var t = text.Replace(".", $"</mspace>.<mspace={_tbKf.fontSize * _mSpaceRate}>");
                t = $"<mspace={_tbKf.fontSize * _mSpaceRate}>{t}</mspace>";
                _tbKf.text = t;
            }
        }

        #region Turbo

        private void OnHyperSpeedStateChanged()
        {
            if (Model.GetBool("HyperSpeedState")) // true
            {
                if (_turbo) return;
                
                var state = Model.Get<PPilotState>("State");
                
                // Remaining state time and curve times are in milliseconds. Example: current 200
                // maps to about 6324 ms and target 350 to 10000 ms. With 1000 ms left, the rate is
                // about 3.68.
                var time = state.EndTime - state.CurrentTime;
                var kfDiff = CalcTimeFromKf((long)state.Value) - CalcTimeFromKf(CurrentValue);
                
                _turboRate = (float)kfDiff / time;
                // The start is moved back so that CalcKf at this moment gives the current value,
                // which avoids a jump when turbo begins.
                _turboStartTime = Time.time - CalcTimeFromKf(CurrentValue) / 1000f;
                
                _turboCurrentTime = Time.time;
                _turboEndTime = _turboCurrentTime + time / 1000f;
                
                _turboTargetKf = (long)state.Value;

                _turbo = true;
            }
            else // false
            {
                _turbo = false;
            }
        }
        
        /// <summary>
        /// Takes times in seconds. Example: 10 s after the start gives 100 + 2.5 * 100 = 350.
        /// </summary>
        private ulong CalcKf(float time, float startTime)
        {
            // x(t) = 100 + 2.5t^2
            // x(t) = 100 + 2.5 * (t - t0)^2

            var x = time - startTime;

            return (ulong)(100d + (2.5f * x * x));
        }

        /// <summary>
        /// Inverse of CalcKf, returning milliseconds. Example: kf 350 gives sqrt(250 / 2.5) * 1000
        /// = 10000.
        /// </summary>
        private ulong CalcTimeFromKf(long kf)
        {
            // t = root((x - 100) / 2.5)
            return (ulong)(Math.Sqrt((kf - 100d) / 2.5) * 1000);
        }

        #endregion
    }
}
