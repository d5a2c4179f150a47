/*
 * Shows the jackpot popup when a jackpot event's place equals the place of the device handed to
 * this panel.
 */
using org.ElvoMex.Core;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.Stellar;
using UnityEngine;

namespace SolreTec.Common.GameComponents.GameEvent.Popup
{
    // Shows the jackpot popup of the panel's player.
    public class PlayerPopupController : Binder, IPlayerDeviceSubscriber
    {
        [SerializeField] private APlayerPopup _jackpotPopup;

        /// <summary>
        /// -1 stands for having no device; passing a null device to PlayerDeviceUpdate sets it back
        /// to -1.
        /// </summary>
        private int _index = -1;

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PGameEvent>("OnGameEvent", OnGameEvent);
        }

        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            _index = device?.PlayerIndex ?? -1;
        }

        private void OnGameEvent(PGameEvent ev)
        {
            if (ev.Jackpot != null && ev.Jackpot.Place == _index)
            {
                // The jackpot name is null when the event's inner Jackpot is absent.
                _jackpotPopup.Show(ev.Jackpot.Jackpot?.JackpotName, GameUtils.FormatValue(ev.Jackpot.Amount), _index);
            }
        }
    }
}
