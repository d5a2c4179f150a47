/*
 * Drives one player's panel from model keys scoped by that player's index: status, bet, balance,
 * error and jackpot display. A device assignment sets Index and binds the handlers to that index's
 * keys. Status changes become states that go to every IPlayerStateSubscriber under this object,
 * including RocketGrab and RocketPlayerFilling. A win runs a timed path that holds the balance
 * text, counts it up to the new balance and then reports it. While a jackpot is shown, incoming
 * statuses are stored and the last one is applied when the jackpot hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketGame.Game;
using RocketGame.Tools;
using RocketGame.UI.State;
using SolreTec;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using ZalmeNo.Internal.Proto.Stellar;
using TMPro;
using UnityEngine;
using SolreTec.Common;
using SolreTec.Common.Device;

namespace RocketGame.UI.Players
{
    public class RocketPlayer : ARocketStateBehaviour, IPlayerDeviceSubscriber
    {
        [SerializeField] private RocketPlayerTimer timer;
        [SerializeField] private RocketPlayerInputAnim inputAnim;
        
        [SerializeField] private PlayerPopupController popups;
        [SerializeField] private Animator winAnimRings;
        
        [SerializeField] private TMP_Text tError;
        [SerializeField] private TMP_Text tBet;
        [SerializeField] private TMP_Text tKf;
        [SerializeField] private TMP_Text tWin;
        [SerializeField] private GameObject goError;

        [SerializeField] private TextMPCacheSetter tBalance;
        [SerializeField] private RocketTextAnimCounterMP tBalanceAnim;
        [SerializeField] private WinSumEffectAnim winSumEffectAnim;

        [SerializeField] private RocketPlayerBorders _playerBorders;
        
        [SerializeField] private AxAnim _animBalanceBack;
        [SerializeField] private AxAnim _animBetBack;

        /// <summary>
        /// Latest balance read from the model; it can be ahead of what is on screen while an
        /// animation holds the text.
        /// </summary>
        private long _balance;
        /// <summary>
        /// Balance that is currently on screen. Counter animations start from it and set it to
        /// _balance when they finish.
        /// </summary>
        private long _balanceDisplayed;
        
        /// <summary>
        /// Last state sent to subscribers. SetState compares against it to skip repeats.
        /// </summary>
        private EPilotPlayerStateType _pilotStatus;
        /// <summary>
        /// Status stored while _isCachingStatus is set. It is reapplied when the jackpot display
        /// ends.
        /// </summary>
        private EPilotPlayerStateType _cacheStatus;
        private bool _isCachingStatus;

        private List<IPlayerStateSubscriber> _playerStateSubscribers;
        
        private long Balance => Model.GetLong(Index.Field("Balance"), 0);
        private int Bet => Model.GetInt(Index.Field("Bet"), 0);
        private PPilotBet PilotBet => Model.Get<PPilotBet>(Index.Field("PilotBet"));
        private string Currency => Model.GetString(Index.Field("Currency"));
        private bool WinEffect => winSumEffectAnim != null;
        
        /// <summary>
        /// Stays -1 until PlayerDeviceUpdate assigns a player, and no model handlers are bound
        /// before then.
        /// </summary>
        public int Index { get; private set; } = -1;

        public RocketPlayer()
        {
            AddAwake(AwakeThis);
            AddStart(StartThis);
            AddDestroy(UnBind);
        }

        private void AwakeThis()
        {
            // Collected once, inactive children included, so subscribers that are hidden still
            // receive state changes.
            _playerStateSubscribers = GetComponentsInChildren<IPlayerStateSubscriber>(true).ToList();
            OnErrorVisibleChanged(false);
            OnPlayerStatusChanged();
        }

        protected void StartThis()
        {
            OnBetChanged();
            OnBalanceChanged();

            AutoBind("OnFormatRefresh", OnFormatRefresh);
        }
        
        protected void OnFormatRefresh()
        {
            OnBalanceChanged();
            Model.Refresh(Index.Field("BetIndex"));
        }

        /// <summary>
        /// While a jackpot is shown, only the status is stored. Ready is forced through with hard
        /// set, so subscribers are notified again even when Ready is already the state. Win starts
        /// the win sequence only when Win is entered, so a repeated Win status does not restart it.
        /// </summary>
        public void OnPlayerStatusChanged()
        {
            var playerState = Model.Get(Index.Field("Status"), EPilotPlayerStateType.Empty);
            
            if (_isCachingStatus)
            {
                _cacheStatus = playerState;
                return;
            }
            
            switch (playerState)
            {
                case EPilotPlayerStateType.Ready:

                    SetState(playerState, true);
                    break;

                case EPilotPlayerStateType.Win:

                    if (_pilotStatus != EPilotPlayerStateType.Win)
                    {
                        ShowWinAnim();
                    }
                    
                    break;
                
                default:
                    SetState(playerState);
                    break;
            }
        }

        public void ShowWinAnim()
        {
            var pilotBet = PilotBet;

            // The status says Win but there is no winning bet to show, so the panel falls back to
            // Ready and the mismatch is logged.
            if (pilotBet == null || pilotBet.Status != PPilotBetStatus.Win)
            {
                SetState(EPilotPlayerStateType.Ready);
                Log.Error($"Player {Index} win event fail. NULL={pilotBet == null}, Status={pilotBet?.Status}");
                return;
            }
            
            Model.EventManager.Invoke("OnSoundManagerPlay", "you_win");
            
            SetState(EPilotPlayerStateType.Win);
            // Holds the balance text. Balance changes that arrive during the sequence still update
            // _balance, but they leave _balanceDisplayed and the OnLocalBalanceChange event alone
            // until the end.
            tBalance.BlockSetText = true;
            
            tKf.text = Text.Get("app.values.format.kf", new TextFormatValue((long)pilotBet.Kf));
            tWin.text = GameUtils.GetFormattedValueString((long)pilotBet.Win, Currency);
            
            // The length of the count-up comes from the win amount through RocketCfg.
            var timeTextAnim = RocketCfg.GetTimeCounterFromValue(pilotBet.Win);
            Path = CPath.Create();

            // When the sum effect is present, it shows the win text in place of tWin, which is
            // hidden.
            if (WinEffect)
            {
                tWin.enabled = false;
                winSumEffectAnim.Play(tWin.text, 1);
            }

            // Timeline: rings show at 0.25 s, the status becomes WinInfo at 1.25 s, and the
            // balance counts up at 2.75 s. Everything is released after timeTextAnim more seconds.
            Path.Wait(0.25f)
                .Action(() =>
                {
                    winAnimRings.SetBool("Show", true);
                })
                .Wait(1)
                .Action(() =>
                {
                    // Writing the status returns through OnPlayerStatusChanged and reaches
                    // subscribers as WinInfo through the default branch.
                    Model.Set(Index.Field("Status"), EPilotPlayerStateType.WinInfo);
                })
                .Wait(1.5f)
                .Action(() =>
                {
                    tBalanceAnim.SetHardText(_balanceDisplayed);
                    // The count runs from the displayed balance to the current one. A negative
                    // balance is shown as 0.
                    tBalanceAnim.SetTextAnim(timeTextAnim, Math.Max(0, _balance), Currency);
                    _animBalanceBack.Play();
                    tBalanceAnim.ColorAnim(timeTextAnim);
                    // The scale pulse is split into 20% up, 20% hold and 60% back, peaking at 1.1.
                    // Example: a 2 s count gives 0.4 s, 0.4 s and 1.2 s.
                    tBalanceAnim.ScaleAnim(timeTextAnim * 0.2f, timeTextAnim * 0.2f, timeTextAnim * 0.6f, 1.1f);
                })
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    winAnimRings.SetBool("Show", false);
                    tBalance.BlockSetText = false;
                    // The display is synced and announced only now, after the held text is
                    // released.
                    _balanceDisplayed = _balance;
                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);
                });
        }

        /// <summary>
        /// A short 0.5 s count-up for balance increases outside a win. It is skipped in Win,
        /// WinInfo and Jp, where the win sequence or the jackpot owns the balance display.
        /// </summary>
        public void OnBalanceUpAnim()
        {
            const float timeTextAnim = 0.5f;

            var state = _pilotStatus;
            if (state == EPilotPlayerStateType.Win ||
                state == EPilotPlayerStateType.WinInfo ||
                state == EPilotPlayerStateType.Jp)
            {
                return;
            }
            
            tBalance.BlockSetText = true;
            Path = CPath.Create()
                .Action(() =>
                {
                    if (_animBalanceBack != null)
                    {
                        _animBalanceBack.Play();
                    }
                    tBalanceAnim.SetHardText(_balanceDisplayed);
                    tBalanceAnim.SetTextAnim(timeTextAnim, Math.Max(0, _balance), Currency);
                    tBalanceAnim.ColorAnim(timeTextAnim);
                    tBalanceAnim.ScaleAnim(timeTextAnim * 0.2f, timeTextAnim * 0.2f, timeTextAnim * 0.6f, 1.1f);
                })
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    tBalance.BlockSetText = false;
                    _balanceDisplayed = _balance;
                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);
                });
        }

        public void SetBorderSettings(int playerAll, int indexThis)
        {
            _playerBorders.SetBorderSettings(playerAll, indexThis);
        }

        #region Binding

        protected void OnDeviceEvent(ECustomInputCode code, bool down)
        {
            ClickEvent(code);
        }

        protected void OnBalanceChanged()
        {
            // Always records the new balance. The displayed value and the change event are updated
            // only when no animation holds the text.
            var balance = Balance;
            _balance = balance;
            
            if (!tBalance.BlockSetText)
            {
                _balanceDisplayed = balance;
                Model.EventManager.Invoke("OnLocalBalanceChange", Index, balance);
            }
            
            // Negative balances are shown as 0. A zero or negative balance is drawn at 0.8 alpha.
            tBalance.SetText(GameUtils.GetFormattedValueString(Math.Max(0, balance), Currency));
            tBalance.SetColor(balance > 0 ? Color.white : Color.white.SetA(0.8f));
        }

        protected void OnErrorChanged(string text)
        {
            tError.text = text.Replace("PILOT", "ROCKET");
        }

        protected void OnErrorVisibleChanged(bool errorVisible)
        {
            // The shown state comes from the model key for this index; the passed flag is not
            // read.
            goError.SetActive(Model.GetBool($"P{Index}ErrorVisible"));
        }

        private void OnPilotBetChanged()
        {
            var pilotBet = Model.Get<PPilotBet>(Index.Field("PilotBet"));
            
            if (pilotBet != null)
            {
                Log.Info($"player {Index} BET={pilotBet}");
            }
        }
        
        private void OnBetChanged()
        {
            tBet.text = GameUtils.GetFormattedValueString(Bet, Currency);
        }
        
        private void OnBetAnim()
        {
            _animBetBack.Play();
        }
        
        private void ClickEvent(ECustomInputCode code)
        {
            if (inputAnim != null)
            {
                inputAnim.Show();
            }
        }

        /// <summary>
        /// Without hard, a state equal to the current one is ignored, so subscribers and the timer
        /// skin are not refreshed twice.
        /// </summary>
        private void SetState(EPilotPlayerStateType playerState, bool hard = false)
        {
             if (_pilotStatus == playerState && !hard)
                return;
            
            _pilotStatus = playerState;
            _playerStateSubscribers.ForEach(p=>p.SetState(_pilotStatus));

            timer.SetSkin(playerState);
        }

        /// <summary>
        /// Showing the jackpot saves the current state and forces Jp. From then on,
        /// OnPlayerStatusChanged only updates the saved state, and hiding the jackpot applies the
        /// latest saved one.
        /// </summary>
        private void OnJackpotShowChanged(bool show)
        {
            _isCachingStatus = show;
            
            if (show)
            {
                _cacheStatus = _pilotStatus;
                SetState(EPilotPlayerStateType.Jp);
            }
            else
            {
                SetState(_cacheStatus);
            }
        }
        
        /// <summary>
        /// All keys are built from Index, so Bind must run after Index is set. UnBind must list the
        /// same keys and handlers, or handlers stay attached to the old player.
        /// </summary>
        protected virtual void Bind()
        {
            Model.EventManager.Bind(Constants.OnChanged(Index.Field("Status")), OnPlayerStatusChanged);
            Model.EventManager.Bind(Constants.OnChanged(Index.Field("PilotBet")), OnPilotBetChanged);
            Model.EventManager.Bind(Constants.OnChanged(Index.Field("Balance")), OnBalanceChanged);
            Model.EventManager.Bind(Constants.OnChanged(Index.Field("Bet")), OnBetChanged);
            Model.EventManager.Bind<bool>(Constants.OnChanged(Index.Field("JackpotShow")), OnJackpotShowChanged);
            Model.EventManager.Bind<string>(Constants.OnChanged(Index.Field("Error")), OnErrorChanged);
            Model.EventManager.Bind<bool>(Constants.OnChanged(Index.Field("ErrorVisible")), OnErrorVisibleChanged);
            Model.EventManager.Bind(Index.Field("OnBetAnim"), OnBetAnim);
            Model.EventManager.Bind<ECustomInputCode, bool>(Index.Event("DeviceBtn"), OnDeviceEvent);
            
            Model.EventManager.Bind(Index.Event("BalanceUpAnim"), OnBalanceUpAnim);
        }

        protected virtual void UnBind()
        {
            Model.EventManager.UnBind(Constants.OnChanged(Index.Field("Status")), OnPlayerStatusChanged);
            Model.EventManager.UnBind(Constants.OnChanged(Index.Field("PilotBet")), OnPilotBetChanged);
            Model.EventManager.UnBind(Constants.OnChanged(Index.Field("Balance")), OnBalanceChanged);
            Model.EventManager.UnBind(Constants.OnChanged(Index.Field("Bet")), OnBetChanged);
            Model.EventManager.UnBind<bool>(Constants.OnChanged(Index.Field("JackpotShow")), OnJackpotShowChanged);
            Model.EventManager.UnBind<string>(Constants.OnChanged(Index.Field("Error")), OnErrorChanged);
            Model.EventManager.UnBind<bool>(Constants.OnChanged(Index.Field("ErrorVisible")), OnErrorVisibleChanged);
            Model.EventManager.UnBind(Index.Field("OnBetAnim"), OnBetAnim);
            Model.EventManager.UnBind<ECustomInputCode, bool>(Index.Event("DeviceBtn"), OnDeviceEvent);
            
            Model.EventManager.UnBind(Index.Event("BalanceUpAnim"), OnBalanceUpAnim);
        }

        #endregion

        #region Unnecessary

        /// <summary>
        /// These base-class state hooks are overridden with empty bodies; the panel reacts to
        /// player status instead.
        /// </summary>
        protected override void SetBetStatus()
        {
        }

        protected override void SetPlayStatus()
        {
        }

        protected override void SetLoseStatus()
        {
        }

        #endregion
        
        /// <summary>
        /// Handlers are rebound only when the index changes. The old keys are unbound before Index
        /// changes, because UnBind builds its keys from the current Index. With Index still -1,
        /// nothing was bound, so unbinding is skipped.
        /// </summary>
        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            if (Index != device.PlayerIndex)
            {
                if (Index >= 0)
                {
                    UnBind();
                }
                
                Index = device.PlayerIndex;
                
                Bind();
            }
        }
    }
}
