/*
 * Shows a player's possible cash-out amount while that player is in the Play state: the bet times
 * the live main coefficient. It redraws when the "MainKfView" key changes (listened to only while
 * enabled), when RocketPlayer pushes a state through SetState, and when a device assigns the
 * player index.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using RocketGame.Game;
using RocketGame.PilotCommon.UI;
using SolreTec;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class RocketGrab : MonoBehaviourTool, IPlayerStateSubscriber, IPlayerDeviceSubscriber
    {
        [SerializeField] private TextAutoSizer _textAutoSizer;
        
        private int _index;
        /// <summary>
        /// Set only through SetState; every state except Play suppresses redrawing.
        /// </summary>
        private EPilotPlayerStateType _stateCurrent;
        
        private PPilotBet PilotBet => Model.Get<PPilotBet>(_index.Field("PilotBet"));

        public RocketGrab()
        {
            AddEnable(OnEnableThis);
            AddDisable(OnDisableThis);
        }
        
        private void OnEnableThis()
        {
            Model.EventManager.Bind(Constants.OnChanged("MainKfView"), RefreshThis);
            RefreshThis();
        }

        private void OnDisableThis()
        {
            Model.EventManager.UnBind(Constants.OnChanged("MainKfView"), RefreshThis);
        }
        
        private void RefreshThis()
        {
            // Outside Play, or with no bet, the method returns without touching the text, so the
            // last drawn amount stays.
            if (_stateCurrent != EPilotPlayerStateType.Play || PilotBet == null)
            {
                return;
            }

            // Coefficients are in hundredths, so 100 means 1.00x, and anything lower is raised to
            // 100. Example: bet 500 and kf 250 give 500 * 250 / 100 = 1250.
            var kf = Math.Max(100, Model.GetLong("MainKfView", 100));
            var value = GameUtils.FormatValue((long)PilotBet.Bet * kf / 100);
            
            // The monospace width passed on is 66% of the auto-sizer's preferred size.
            _textAutoSizer.SetText(Text.Get("app.game.grab", GameUtils.FormatMonospace(value, (int)(_textAutoSizer.PreferredSize * 0.66f))));
        }
        
        public void SetState(EPilotPlayerStateType state)
        {
            _stateCurrent = state;
            RefreshThis();
        }

        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            // A null device sets the index to -1.
            _index = device?.PlayerIndex ?? -1;
            RefreshThis();
        }
    }
}
