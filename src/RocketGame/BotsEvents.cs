/*
 * Raises a one-time drop event for each bot that wins during a round. Each bot-list update adds
 * every entry that is neither the local device nor a player to a name-keyed history. A bot's first
 * positive win flags it there and fires OnManDropEvent, but only while the game state is Play.
 * Entering the Bet state clears the history so bots can fire again.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using static org.ElvoMex.Core.Settings;
using System.Collections.Generic;

namespace RocketGame
{
  public class BotsEvents : Binder
  {
    protected override void BindOnStart()
    {
      base.BindOnStart();
      AutoBind<List<RocketBetInfo>>("OnBotsChanged", OnBotsChanged);
      AutoBind<ZalmeNo.Internal.Proto.Stellar.PPilotState>("OnStateChanged", OnStateChanged);
    }

    public void OnStateChanged(ZalmeNo.Internal.Proto.Stellar.PPilotState state)
    {
      if (state.GameState == ZalmeNo.Internal.Proto.Stellar.PEventGameState.Bet)
        _history.Clear();
    }

    private Dictionary<string, HistoryPlayerBet> _history = new Dictionary<string, HistoryPlayerBet>();
    public void OnBotsChanged(List<RocketBetInfo> bots)
    {
      for (int i = 0; i < bots.Count; i++)
      {
        var bot = bots[i];
        if (!bot.IsCurrentDevice && !bot.IsPlayer)
        {
          if (!_history.ContainsKey(bot.Name))
          {
            _history.Add(bot.Name, new HistoryPlayerBet()
            {
              Name = bot.Name,
              Win = false,
            });
          }

          // The Win flag stops repeated updates of the same winning bot from firing again, and
          // bots sharing a name share one entry.
          if (bot.Win > 0 && !_history[bot.Name].Win)
          {
            _history[bot.Name].Win = true;
            // A missing State counts as Bet, so no event fires then.
            if ((Model.Get<ZalmeNo.Internal.Proto.Stellar.PPilotState>("State")?.GameState ?? ZalmeNo.Internal.Proto.Stellar.PEventGameState.Bet) == ZalmeNo.Internal.Proto.Stellar.PEventGameState.Play)
            {
              Settings.Invoke("OnManDropEvent", bot.Win, "", bot.Name);
            }
          }
        }
      }
    }

    private class HistoryPlayerBet
    {
      public bool Win { get; set; }
      public string Name { get; set; }
      public bool Self { get; set; }
    }
  }
}
