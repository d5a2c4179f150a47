/*
 * Tracks the button states of one place and raises ButtonChanged only on a real change. Press
 * sends a down and then an up. HardSetBtnValue records a state silently, which can swallow the
 * next matching change.
 */
using System;
using System.Collections.Generic;

namespace SolreTec.Common.Device
{
    // The button panel of one place.
    public abstract class APlayerDevice
    {
        private readonly Dictionary<ECustomInputCode, bool> _buttons = new Dictionary<ECustomInputCode, bool>();

        protected APlayerDevice(int playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public int PlayerIndex { get; }

        public event Action<ECustomInputCode, bool> ButtonChanged;

        // Presses and releases a button.
        public void Press(ECustomInputCode code)
        {
            SetBtnValue(code, true);
            SetBtnValue(code, false);
        }

        // Sets a button's state without raising it.
        public void HardSetBtnValue(ECustomInputCode code, bool value)
        {
            _buttons[code] = value;
        }

        private void SetBtnValue(ECustomInputCode code, bool value)
        {
            // A code that has not been seen yet always raises the event, and a repeat of the
            // stored value is dropped. For example, after HardSetBtnValue(code, true), Press
            // raises only the release.
            if (_buttons.TryGetValue(code, out var old) && old == value)
            {
                return;
            }

            _buttons[code] = value;
            ButtonChanged?.Invoke(code, value);
        }
    }

    public interface IPlayerDeviceSubscriber
    {
        void PlayerDeviceUpdate(APlayerDevice device);
    }
}
