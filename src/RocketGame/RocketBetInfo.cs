using System.Collections.Generic;

namespace RocketGame
{
    // One bet of the round: a bot, another player or a place of this device.
    public class RocketBetInfo
    {
        public bool IsPlayer;
        public bool IsMobile;
        public bool IsCurrentDevice;
        public string Name;
        public uint Place;
        public ulong DeviceId;
        public ulong Bet;
        public ulong Win;
        public long Time;
        public long TimeWin;
    }

    // The bets of the current round; each polled list updates it.
    public class RocketBetInfoRoundList
    {
        private readonly List<RocketBetInfo> _list = new List<RocketBetInfo>();
        private ulong _roundId;

        public List<RocketBetInfo> UpdateList(ulong roundUniqueId, List<RocketBetInfo> bots)
        {
            if (roundUniqueId != _roundId)
            {
                _roundId = roundUniqueId;
                _list.Clear();
            }

            foreach (var bot in bots)
            {
                var index = _list.FindIndex(b => b.DeviceId == bot.DeviceId && b.Place == bot.Place);
                if (index < 0)
                {
                    _list.Add(bot);
                }
                else
                {
                    _list[index] = bot;
                }
            }

            return _list;
        }
    }
}
