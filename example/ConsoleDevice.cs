// Stands in for the cabinet's hardware device of one place: a typed button name (first, second, double,
// ScrollMoveUp, ScrollMoveDown) presses and releases that button.
using System;
using SolreTec.Common.Device;

namespace Example
{
    public class ConsoleDevice : APlayerDevice
    {
        public ConsoleDevice(int playerIndex) : base(playerIndex)
        {
        }

        public void Press(string button)
        {
            if (Enum.TryParse(button + "Button", true, out ECustomInputCode code) || Enum.TryParse(button, true, out code))
            {
                Press(code);
            }
            else
            {
                Console.WriteLine("unknown button " + button);
            }
        }
    }
}
