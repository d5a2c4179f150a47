/*
 * Per-player "Ready" state, where a seat picks a bet size and places a bet. On entry it clears the
 * previous round's bet, removes the player's bot from the list and re-checks the bet size. Button
 * releases are debounced: one button requests "BetWait" if the balance allows, and others step
 * `BetIndex`. A bet found on the server while in this state is adopted and sends the player to
 * "Play". A Play or Lose phase from the server sends the player to "Wait".
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Device;

namespace RocketGame.FsmPlayer
{
    public class SPReady : AStatePlayerBaseRocket
    {
        public override string StateName => "Ready";
        DateTime _lastClick = DateTime.Now;

        /// <summary>
        /// Set when a FirstButton release fails the balance check. Every transition out of this
        /// state and the end of `Enter` clear it.
        /// </summary>
        private bool _needCheckTransparentKey = false;
        
        public SPReady(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(Enter);
            Bind("OnPlayerBetRefresh", OnPlayerBetRefresh);
            
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            BalanceOffset = 0;
            Model.Set(Field("PlayBet"), 0L);
            Status = EPilotPlayerStateType.Ready;

            if (PilotBet != null)
            {
                // A bot is removed only when a bet from the previous round is still held.
                RocketUtils.RemoveBot(PlayerIndex);
            }

            PilotBet = null;
            CheckBetDegradation();

            // A stored key is replayed as a release only if the flag is still set from a failed
            // FirstButton press. The key is cleared afterwards either way.
            var transparentKey = Model.Get(Field("TransparentKey"), ECustomInputCode.None);
            if (transparentKey != ECustomInputCode.None && _needCheckTransparentKey)
            {
                OnDeviceEvent(transparentKey, false);
            }
            
            Model.Set(Field("TransparentKey"), ECustomInputCode.None);
            _needCheckTransparentKey = false;
        }

        public void OnPlayerBetRefresh()
        {
            // The server already holds a bet for this seat, so the local state has fallen behind.
            // The bet is adopted and the player jumps straight to "Play".
            if (TryFindPlayerBet(out var bet))
            {
                Stats.AddStat("BetIncorrectlyHandleStateReady");
                PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in READY state: {bet}");
                PilotBet = bet;
                _needCheckTransparentKey = false;
                Parent.Change("Play");
            }
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Only releases (value false) are handled; presses are ignored.
            if (!value)
            {
                LastInputTime = DateTime.Now;

                // The 300 ms debounce applies to every key except DoubleButton, and only accepted
                // clicks move `_lastClick`. For example, releases at 0, 200 and 400 ms: the first
                // is accepted, the second is dropped, and the third is accepted (400 ms after 0).
                // DoubleButton matches no case below, so here it only updates `LastInputTime`.
                if (key != ECustomInputCode.DoubleButton)
                {
                    if ((DateTime.Now - _lastClick).TotalMilliseconds < 300)
                        return;
                    _lastClick = DateTime.Now;
                }

                switch (key)
                {
                    case ECustomInputCode.FirstButton:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        _needCheckTransparentKey = true;
                        // On insufficient balance the flag stays true and the bet size is
                        // re-checked, but the state does not change.
                        if (!CheckAvailableBalance(Bet))
                        {
                            CheckBetDegradation();
                            return;
                        }

                        _needCheckTransparentKey = false;
                        Parent.Change("BetWait");
                        break;
                    case ECustomInputCode.SecondButton:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(Field("OnBetAnim"));

                        // SecondButton and ScrollMoveUp both step `BetIndex` up; ScrollMoveDown
                        // steps it down.
                        BetIndex++;
                        break;
                    case ECustomInputCode.ScrollMoveDown:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(Field("OnBetAnim"));

                        BetIndex--;
                        break;
                    case ECustomInputCode.ScrollMoveUp:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(Field("OnBetAnim"));

                        BetIndex++;
                        break;
                }
            }
        }

        protected override void SetLoseState()
        {
            _needCheckTransparentKey = false;
            Parent.Change("Wait");
        }

        protected override void SetPlayState()
        {
            _needCheckTransparentKey = false;
            Parent.Change("Wait");
        }
    }
}
