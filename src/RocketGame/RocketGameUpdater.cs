/*
 * Polls the pilot game server and copies its reply into the shared model. Request sends a ping
 * stamped with the local file-time clock, plus the model's PlayersCount (default 0), through the
 * client stored under RocketGameClient. ApplyResponse ignores replies without pilot data and
 * stores the history only when it is non-empty. It converts the bots and merges them per round
 * before storing them, and passes the echoed ping time to PingHandle.
 */
using org.ElvoMex.Core.Games.Common;
using static org.ElvoMex.Core.Settings;
using Log = org.ElvoMex.Core.Log;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using System.Linq;

namespace RocketGame
{
  public class RocketGameUpdater : GameUpdater
  {
    private IGameClientRequester<PPilotGameRequest> Client => Model.Get<IGameClientRequester<PPilotGameRequest>>("RocketGameClient");
    private RocketBetInfoRoundList _betInfoRoundList = new RocketBetInfoRoundList();

    public override IObservable<PClientResponse> Request()
    {
      return Client.Request(new PPilotGameRequest()
      {
        Ping = new PPilotPing()
        {
          Time = (ulong)DateTime.Now.ToFileTime()
        },
        Info = new PPilotInfo()
        {

        }
      }, new PClientRequest
      {
        Module = PModule.PGamesPilot,
        PlayersCount = new PPlayersCount
        {
          PlayerCount = (uint)Model.GetInt("PlayersCount", 0)
        },
      }, true);
    }

    public override void ApplyResponse(PClientResponse res)
    {
      if (res.Pilot == null)
      {
        Log.Warn($"res.Pilot IS NULL {res}");
        return;
      }

      {
        var history = res.Pilot.History;
        if (history != null && history.Count > 0) Model.Set("History",
            res.Pilot.History
            .ToList());
      }

      // Bots are merged under State.UniqueId, so a reply carrying bots must also carry a state.
      if (res.Pilot.Bots != null)
        Model.Set("Bots", _betInfoRoundList.UpdateList(res.Pilot.State.UniqueId
          , res.Pilot.Bots
          .Select(b => b.ToRocketBetInfo())
          .ToList())
        );

      if (res.Pilot.Ping != null)
      {
        // The ping time is the value Request stamped, so PingHandle can compare it with the
        // current clock.
        PingHandle((long)res.Pilot.Ping.Time);
      }
    }
  }
}
