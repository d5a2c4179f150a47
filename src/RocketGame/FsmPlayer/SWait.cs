/*
 * Per-player "Wait" state for a seat with no bet in the running round. The player can still change
 * the bet size with debounced button releases, but this state has no handler for placing a bet.
 * Every 0.3 s, and on each "OnPlayerBetRefresh" event, it looks for a server bet for this seat. A
 * bet found there is adopted and routed by its status to "Play", "Take" or "Lose". A Bet phase
 * from the server sends the player to "Ready".
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Model;
using SolreTec;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame.FsmPlayer
{
    public class SWait : AStatePlayerBaseRocket
    {
        public override string StateName => "Wait";
        DateTime _lastClick = DateTime.Now;
        public SWait(int playerIndex, DynamicModel model) : base(playerIndex, model)
        {
            AddEnter(EnterThis);
            
            AddLoop(CheckBets, 0.3f);

            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
            Bind("OnPlayerBetRefresh", CheckBets);
        }

        protected void EnterThis()
        {
            Model.Set(Field("PlayBet"), 0L);
            Status = EPilotPlayerStateType.Empty;
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Unlike `SPReady`, the 300 ms debounce here is checked for every key, including
            // DoubleButton and presses. Only releases move `_lastClick`.
            if ((DateTime.Now - _lastClick).TotalMilliseconds < 300) return;

            if (!value)
            {
                _lastClick = DateTime.Now;
                switch (key)
                {
                    // SecondButton and ScrollMoveUp step `BetIndex` up; ScrollMoveDown steps it
                    // down. FirstButton matches no case.
                    case ECustomInputCode.SecondButton:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(Field("OnBetAnim"));

                        _lastClick = DateTime.Now;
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

        public void OnPlayerBetRefresh(PPilotBet bet)
        {
            PlayerLogWarn($"FOUND INCORRECTLY HANDLE BET in Wait state: {bet}");
            Stats.AddStat("BetIncorrectlyHandleStateWait");
            
            // The server bet becomes the local bet before the state changes, so the next state
            // sees it.
            SetPlayerBet(bet);

            // Accept goes to "Play", Win to "Take" and Lose to "Lose". Any other status keeps the
            // player here and is re-checked on the next loop.
            switch (bet.Status)
            {
                case PPilotBetStatus.Accept:
                    Parent.Change("Play");
                    break;
                case PPilotBetStatus.Win:
                    Parent.Change("Take");
                    break;
                case PPilotBetStatus.Lose:
                    Parent.Change("Lose");
                    break;
            }
        }

        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }

        protected void CheckBets()
        {
            if (TryFindPlayerBet(out var bet))
            {
                OnPlayerBetRefresh(bet);
            }
        }
    }
}
