/*
 * Converts between the protocol's pilot messages, the shared model and the UI's bet rows.
 * ApplyInfo copies round info into a DynamicModel. ToRocketBetInfo and CreateBot build
 * RocketBetInfo rows. InsertBot and RemoveBot edit the "Bots" list in Settings.Model for a place
 * of this device: each reads the list, drops that place's row, may append a new row, and writes
 * the list back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;

namespace RocketGame
{
    public static class RocketUtils
    {
        public static void ApplyInfo(DynamicModel model, PPilotInfo info)
        {
            model.Set("BetArray", info.Bets.Select(b => (int)b).ToArray());
            model.Set("BetDefault", (int)info.DefaultBet);
            model.Set("Messages", info.Message.ToList());
        }

        public static string CreateOtherPlayerName(string name, string shopName, int place, bool anonymous, ulong deviceId)
        {
            // Anonymous players and players with no name are shown by shop, device id and place:
            // shop "Hall", device 42 and place 3 give "Hall#42-3".
            return anonymous || string.IsNullOrEmpty(name) ? $"{shopName}#{deviceId}-{place}" : name;
        }

        public static RocketBetInfo ToRocketBetInfo(this PPilotBot bot)
        {
            // IsCurrentDevice compares the bot's token with the token of the GameClient registered
            // in Settings.Model.
            return new RocketBetInfo
            {
                IsPlayer = bot.IsPlayer,
                IsMobile = bot.ClientId == PClient.Mobile,
                IsCurrentDevice = bot.Token.Equals(Settings.Model.Get<IGameClientMainRequester>("GameClient")?.GetToken()),
                Name = bot.Name,
                Place = bot.Place,
                DeviceId = bot.Id,
                Bet = bot.Bet,
                Win = bot.Win,
                Time = bot.CreatedAt,
                TimeWin = bot.WinAt,
            };
        }

        // The row of a place of this device.
        public static RocketBetInfo CreateBot(PPilotBet bet, int playerIndex)
        {
            // Both times use the current Unix time in milliseconds. TimeWin stays 0 while the bet
            // has no win.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return new RocketBetInfo
            {
                IsPlayer = true,
                IsCurrentDevice = true,
                Name = $"Player {playerIndex}",
                Place = (uint)playerIndex,
                Bet = bet.Bet,
                Win = bet.Win,
                Time = now,
                TimeWin = bet.Win > 0 ? now : 0,
            };
        }

        /// <summary>
        /// Replaces this device's row for the place instead of adding a second one. Inserting two
        /// CreateBot rows for place 2 leaves one row for place 2. Rows of other devices with the
        /// same place are kept.
        /// </summary>
        public static void InsertBot(RocketBetInfo bot)
        {
            var bots = WithoutPlace((int)bot.Place);
            bots.Add(bot);
            Settings.Model.Set("Bots", bots);
        }

        public static void RemoveBot(int playerIndex)
        {
            Settings.Model.Set("Bots", WithoutPlace(playerIndex));
        }

        /// <summary>
        /// Reads "Bots", with an empty list when the key is absent, and removes only this device's
        /// rows for the place. The callers write the result back with Set.
        /// </summary>
        private static List<RocketBetInfo> WithoutPlace(int playerIndex)
        {
            var bots = Settings.Model.Get("Bots", new List<RocketBetInfo>());
            bots.RemoveAll(b => b.IsCurrentDevice && b.Place == playerIndex);
            return bots;
        }
    }
}
